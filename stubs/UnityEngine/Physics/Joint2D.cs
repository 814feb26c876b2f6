// Stand-in for the Unity engine: 2D joints; they keep their settings (no solver), and jointed bodies skip contacts unless enableCollision.
namespace UnityEngine
{
	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }
		public bool enableCollision { get; set; }

		public Rigidbody2D attachedRigidbody
		{
			get { return GetComponent<Rigidbody2D>(); }
		}
	}

	public class AnchoredJoint2D : Joint2D
	{
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class FixedJoint2D : AnchoredJoint2D
	{
		public float frequency { get; set; }
		public float dampingRatio { get; set; }
	}

	public class HingeJoint2D : AnchoredJoint2D
	{
	}
}
