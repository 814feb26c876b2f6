using UnityEngine;
using System.Collections;

/// <summary>
/// This object is a trigger that periodically blows a wave of wind across its area; while the ball
/// is inside the moving wind zone it gets pushed in the wind direction
/// </summary>
public class BellowWindObject : TriggerUnbreakableObject {

	public WindDirection windDirection;
	public float windForce;
	public float windAnimationTime;
	public float nextWindDelay;
	public ParticleSystem windParticles;
	public Transform minZoneGizmo, maxZoneGizmo;
	public bool activeGizmos;
	
	private BoxCollider2D windCollider;
	private float minZone, maxZone;

	protected override void Start()
	{
		base.Start();
		windCollider = GetComponent<BoxCollider2D>();
		StartCoroutine(WindAnimation());
		minZoneGizmo.gameObject.SetActive(activeGizmos);
		maxZoneGizmo.gameObject.SetActive(activeGizmos);
	}

	IEnumerator WindAnimation()
	{
		float time = 0;
		// Time for the wind front to cross the collider. A width of 6.4 and windForce 1 give 1
		// second.
		float completeTime = windCollider.bounds.size.x * 0.15625f / windForce;//Enough time for all particles to dissapear once they are emitted (using windForce as velocity)
		windParticles.startLifetime = completeTime;
		windParticles.startSpeed = windForce * 6.5f;//It determines the total length that the particle will travel
		windParticles.Play();
		
		// Collider edges along x, measured in the parent's space.
		float max = transform.localPosition.x + windCollider.offset.x + windCollider.size.x/2;
		float min = transform.localPosition.x + windCollider.offset.x - windCollider.size.x/2;
		while(time < windAnimationTime)
		{
			time += Time.deltaTime;
			// Lerp clamps t, so the leading edge moves from max to min over completeTime and then
			// stays at min.
			minZone = Mathf.Lerp(max, min, time / completeTime);
			// The trailing edge stays at max until the last completeTime seconds, then sweeps to
			// min. With windAnimationTime 5 and completeTime 1, the whole width is windy from 1 s
			// to 4 s.
			maxZone = Mathf.Lerp(max, min, (time - (windAnimationTime - completeTime)) / completeTime);
			// Emission stops once the trailing edge starts moving, so no particles outlive the
			// wave.
			if(time > windAnimationTime - completeTime)
			   windParticles.Stop();
			if(activeGizmos)
			{
				minZoneGizmo.localPosition = new Vector3(minZone, minZoneGizmo.localPosition.y, minZoneGizmo.localPosition.z);
				maxZoneGizmo.localPosition = new Vector3(maxZone, maxZoneGizmo.localPosition.y, maxZoneGizmo.localPosition.z);
			}
			yield return null;
		}

		// During the delay both edges sit at min, so the wind zone has shrunk to a single point.
		yield return new WaitForSeconds(nextWindDelay);

		// Repeat animation
		StartCoroutine(WindAnimation());
	}

	#region GameMode overrides
	public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity,
		Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
	{
		float contactPointNormalized = transform.localPosition.x + transform.InverseTransformPoint(contactPoint).x;
		// Outside the zone the ball keeps its incoming velocity, and a new prediction is still
		// asked for.
		if(contactPointNormalized >= minZone && contactPointNormalized <= maxZone)
		{
			Vector2 windVector = (windDirection == WindDirection.LEFT) ? Vector2.left * windForce : Vector2.right * windForce;
			velocityResult = incomingVelocity + windVector;
			recalculatePrediction = true;
			return true;
		}
		else
		{
			velocityResult = incomingVelocity;
			recalculatePrediction = true;
			return true;
		}
	}
	#endregion
}
