// Stand-in for the Unity engine: 2D joints; they keep their settings (no solver), and jointed bodies skip contacts unless enableCollision.
namespace UnityEngine
{
	public struct JointMotor2D
	{
		public float motorSpeed { get; set; }
		public float maxMotorTorque { get; set; }
	}

	public struct JointAngleLimits2D
	{
		public float min { get; set; }
		public float max { get; set; }
	}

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
		public Vector2 anchor { get; set; }
		public Vector2 connectedAnchor { get; set; }
		public bool autoConfigureConnectedAnchor { get; set; } = true;
	}

	public class FixedJoint2D : AnchoredJoint2D
	{
		public float frequency { get; set; }
		public float dampingRatio { get; set; }
	}

	public class HingeJoint2D : AnchoredJoint2D
	{
		public bool useMotor { get; set; }
		public bool useLimits { get; set; }
		public JointMotor2D motor { get; set; }
		public JointAngleLimits2D limits { get; set; }

		public float jointAngle
		{
			get { return (attachedRigidbody != null ? attachedRigidbody.rotation : 0f) - (connectedBody != null ? connectedBody.rotation : 0f); }
		}

		public float jointSpeed
		{
			get { return (attachedRigidbody != null ? attachedRigidbody.angularVelocity : 0f) - (connectedBody != null ? connectedBody.angularVelocity : 0f); }
		}
	}
}
