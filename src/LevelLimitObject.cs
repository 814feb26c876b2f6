/*
 * Level wall or ceiling. A hit plays a boundary sound scaled by speed and panned by contact x, and
 * spawns particles at the contact point turned to suit its side. In Start the left and right walls
 * store their x in static fields, which panning uses.
 */
using UnityEngine;

public class LevelLimitObject : UnbreakableObject {
	public enum Limit
	{
		leftWall,
		ceil,
		rightWall
	}

	public Limit limit;

	public GameObject hitParticles;

	public static float xMin;
	public static float xMax;

	protected override void Start()
	{
		base.Start();

		if(limit == Limit.leftWall)
			xMin = transform.position.x;
		else if(limit == Limit.rightWall)
			xMax = transform.position.x;
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		base.Hit(ball, contactPoint, incomingVelocity, 0);

		float volume = 1f;
		// A speed of 6 passes only the >5 test and gives 0.6. A speed of 5 or less gives 0.4.
		if(incomingVelocity.magnitude > 12f)
			volume = 1f;
		
		else if(incomingVelocity.magnitude > 7f)
			volume = 0.8f;
			
		else if(incomingVelocity.magnitude > 5f)
			volume = 0.6f;

		else
			volume = 0.4f;

		if(SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.boundary, volume, MathUtils.Remap(contactPoint.x, xMin, xMax, -0.5f, 0.5f));

		GameObject instance = Instantiate(hitParticles);
		ParticleSystem particles = instance.GetComponent<ParticleSystem>();

		particles.transform.position = new Vector3(contactPoint.x, contactPoint.y, 0);

		// The left wall keeps the prefab's facing. The ceiling turns the particles by 90 degrees
		// and the right wall by 180.
		switch (limit)
		{
		case Limit.ceil:
			particles.startRotation = Mathf.Deg2Rad * 90;
			particles.transform.Rotate(0, 90, 0);
			break;
		case Limit.rightWall:
			particles.startRotation = Mathf.Deg2Rad * 180;
			particles.transform.Rotate(0, 180, 0);
			break;
		default:
			break;
		}
	}
}
