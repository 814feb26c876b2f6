/*
 * Plays out a duckling's death: hit, a hop into the nearest hole, a bob on the water there, and
 * finally a drop to the floor and a walk to the right. Hit or OnObjectHit marks it dead and calls
 * StartHitAnimation, which picks the hole and starts FallToHole. Setting the hole property
 * subscribes it to "BallInTheHole". Once FallToHole has set fallFinished, the next ball in that
 * same hole stops the bobbing and starts FallToGround. That ends in MoveToRightAnimation, which
 * lines it up on the floor or sends it off screen.
 */
using UnityEngine;
using System.Collections;

public class Duckling : Snowgie
{
    /// <summary>
    /// Set only once FallToHole has placed the duckling in its hole, so OnBallInTheHole ignores
    /// balls that land during the fall.
    /// </summary>
    private bool fallFinished = false;

    private Hole _hole;

    public Hole hole
    {
        get { return _hole; }
        // The old listener is always removed first, so repeated assignments never subscribe twice;
        // assigning null leaves it unsubscribed.
        set
        {
            _hole = value;

            Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
            if (_hole != null)
            {
                Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
    }

    public override bool IsAlive
    {
        get { return base.IsAlive && !destroyed; }
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        // Both hit paths do the same work: the collider is disabled and dead is set so later
        // contacts are ignored, and the tile is cleared before the hole animation starts.
        if (dead || _jumping) return;

        gameObject.GetComponent<Collider2D>().enabled = false;
        _hits++;
        dead = true;
        tile = null;
        StartHitAnimation();
    }

    protected override void OnObjectHit(CollisionableObject tileHit, Ball ball)
    {
        // Reacts only when the object hit is the tile this duckling stands on.
        if (dead || _tile != tileHit) return;

        gameObject.GetComponent<Collider2D>().enabled = false;
        _hits++;
        dead = true;
        tile = null;
        StartHitAnimation();
    }

    protected virtual void OnBallInTheHole(Hole holeToCheck, Ball ball)
    {
        // A ball in another hole, or one arriving before the fall has finished, is ignored.
        if (holeToCheck != hole || !fallFinished) return;

        // Clearing hole also unsubscribes, so later balls in this hole cannot start a second fall.
        hole = null;

        DelayedDeath();

        // The hole bobbing coroutine would keep overwriting x and rotation during the fall, so it
        // is stopped first.
        if (_idleFloor_c != null) StopCoroutine(_idleFloor_c);
        StartCoroutine(FallToGround(GameController.instance.SnowgiesFloorRef.position.y - 0.1f / Level.Instance.SelectedLevel.scale));
    }

    public override void GameWon()
    {
        _gameWon = true;
    }

    public override void Idle()
    {
        animator.Play("Idle_Ball", 0, Random.Range(0f,0.7f));
    }

    public override void Jump()
    {
        animator.Play("Jump_Ball");
        hitParticles.Play();
    }

    public override void Run()
    {
        animator.Play("Jump_Water");
    }

    public override void IdleFloor()
    {
        animator.CrossFade("Idle_Ball", 0.25f, 0, Random.Range(0f,0.7f));
    }

    public override void Balance()
    {
    }

    public override void Dancing()
    {
    }

    public override void Happy(Snowgie snowgie)
    {
    }

	private float xMovementTime = 0.7f;
	private float yOffset = -0.15f;

	/// Makes the Snowgie fall to the hole
	protected override void StartHitAnimation()
	{
		float distance = 0f;
		Hole nHole = null;
		// Check the correct hole in the array
		foreach(Hole hole in GameObject.FindObjectsOfType<Hole>())
		{
			// Keeps the hole closest in x; with <= a tie goes to the hole enumerated later.
			if(nHole == null || Mathf.Abs(transform.position.x - hole.transform.position.x) <= distance)
			{
				nHole = hole;
				distance = Mathf.Abs(transform.position.x - nHole.transform.position.x);
			}
		}
		hole = nHole;
		tile = null;
		Messenger.Broadcast("SnowgieInHole");

		Jump();

		// The landing point is the position of that hole's cover, not of the hole itself.
		StartCoroutine(FallToHole(GameController.instance.holeCovers.GetHoleCoverTransform(hole).position));

		StartCoroutine(Scale());
	}

	protected virtual IEnumerator FallToHole(Vector2 targetPosition)
	{
		Vector2 initialPosition = transform.position;
		Vector2 initialVelocity = new Vector2(0, 5.4f);

		// The bob phase is speed × time × π, so one cycle lasts 2/speed seconds (10 to 20 s);
		// dividing a random 0–2 by speed gives a random start phase over a whole cycle.
		float idleSpeed = Random.Range(0.1f, 0.2f);
		float idleStartingTime = Random.Range(0f,2f)/idleSpeed;
		float idleAmplitude = 0.6f;
		float idleRotationTime = Mathf.PI/4;

		Vector2 idleInitialPos = targetPosition;

		// The position and rotation of the ball are modified via function calls
		targetPosition = new Vector2(idleAmplitude * Mathf.Sin(idleStartingTime * idleSpeed * Mathf.PI) + targetPosition.x, targetPosition.y + yOffset);
		// Computed with the same phase as the bob, so when HoleIdleAnimation takes over at
		// idleStartingTime the x and rotation carry on without a jump.
		float targetRotation = RotationFunction(idleStartingTime * idleSpeed * Mathf.PI,
												-90, 0, idleRotationTime);

		// x eases from start to target over xMovementTime; ClampForever keeps the end value once
		// the vertical fall lasts longer.
		AnimationCurve posAnimCurve = AnimationCurve.EaseInOut(0,initialPosition.x,xMovementTime,targetPosition.x); 
		posAnimCurve.preWrapMode = WrapMode.ClampForever;
		posAnimCurve.postWrapMode = WrapMode.ClampForever;

		AnimationCurve rotationAnimCurve = AnimationCurve.EaseInOut(0,transform.localRotation.eulerAngles.y,xMovementTime,targetRotation); 
		rotationAnimCurve.preWrapMode = WrapMode.ClampForever;
		rotationAnimCurve.postWrapMode = WrapMode.ClampForever;

		yield return new WaitForSeconds(0.35f);

		int step = 0;
		float initTime = Time.time;

		// y follows PhysicsSimulation from an upward start velocity, stepping once per fixed
		// update, until it is within 0.2 of the target; if it already is, the loop never runs.
		while(transform.position.y - targetPosition.y > 0.2f)
		{
			Vector2 newPosition = PhysicsSimulation.CalculatePosition(initialPosition, initialVelocity, step, -1f, 1f);

			transform.position = new Vector3(posAnimCurve.Evaluate(Time.time - initTime), newPosition.y, transform.position.z);
			transform.localRotation = Quaternion.Euler(0,
													   rotationAnimCurve.Evaluate(Time.time - initTime),
											          	               0);


			yield return new WaitForFixedUpdate();

			step++;
	    }

		// Snaps to the exact target, which is yOffset below the hole cover; the bob keeps this y.
		transform.position = new Vector3(targetPosition.x, targetPosition.y, transform.position.z);

		IdleHole(idleInitialPos, idleSpeed, idleAmplitude, idleRotationTime, idleStartingTime);
		fallFinished = true;
    }

	public virtual void IdleHole(Vector2 initialPos, float speed, float amplitude, float rotationChangeTime, float startingTime = 0.0f)
	{
		animator.CrossFade("Idle_Water",0.05f);
		_idleFloor_c = StartCoroutine(HoleIdleAnimation(initialPos, speed, amplitude, rotationChangeTime, startingTime));
	}

	protected virtual IEnumerator HoleIdleAnimation(Vector2 initialPos, float speed, float amplitude, float rotationChangeTime, float startingTime = 0.0f)
	{
		float startX = initialPos.x;
		float elapsedTime = startingTime;
		while(true)
		{
			// x swings ±amplitude around the cover's x; rotation follows RotationFunction on the
			// same phase.
			transform.position = new Vector3(amplitude * Mathf.Sin(elapsedTime * speed * Mathf.PI) + startX, transform.position.y, transform.position.z);
			transform.localRotation = Quaternion.Euler(0,RotationFunction(elapsedTime * speed * Mathf.PI, -90, 0, rotationChangeTime), 0);
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Returns a periodic angle over a 2π cycle: min, a linear ramp to max centred on π/2, max, a
	/// ramp back down centred on 3π/2, then min. Each ramp spans 2·changeTime. With min -90, max 0
	/// and changeTime π/4, the slope is 90/(π/2) ≈ 57.3 per unit, so at π/2 it gives -45.
	/// </summary>
	private float RotationFunction(float time, float min, float max, float changeTime)
	{
		time %= 2*Mathf.PI;
		float ab = (max - min) / (2*changeTime);

		if(time < Mathf.PI/2 - changeTime)
		{
			return min;
		}
		else if(time >= Mathf.PI/2 - changeTime && time <= Mathf.PI/2 + changeTime)
		{
			// At π/2 − changeTime this gives min and at π/2 + changeTime it gives max, so the ramp
			// joins both flat segments.
			return ab * time + min + (max - min)/2 - ab*Mathf.PI/2;
		}
		else if(time > Mathf.PI/2 + changeTime && time < 3*Mathf.PI/2 - changeTime)
		{
			return max;
		}
		else if(time >= 3*Mathf.PI/2 - changeTime && time <= 3*Mathf.PI/2 + changeTime)
		{
			return -ab * time + min + (max - min)/2 + 3*ab*Mathf.PI/2;
		}
		else
		{
			return min;
		}
	}

	/// Makes the Snowgie fall to the floor
	protected override IEnumerator FallToGround(float targetHeight)
	{
		Run();

		float elapsedTime = 0;
		float fallTime = 0.25f;
		float startRot = transform.localRotation.eulerAngles.y;
		float targetRot = startRot < 0 ? -90 : 270;
		float startPosY = transform.position.y;
		while (elapsedTime <= fallTime)
		{
			transform.position = new Vector3(transform.position.x, Mathf.Lerp(startPosY, targetHeight, elapsedTime/fallTime), transform.position.z);
			transform.localRotation = Quaternion.Euler(0,Mathf.Lerp(startRot, targetRot, elapsedTime/fallTime), 0);
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		// Holds on the floor for the same time as the drop before moving.
		yield return new WaitForSeconds(fallTime);
		transform.position = new Vector3(transform.position.x, targetHeight, zPosFalling);
		Messenger.Broadcast("SnowgieInFloor");
		startExitAnimation = true;
		int snowgiesInFloor = (GameController.instance.gameMode as GameModeSnowgies).SnowgiesInFloor;
		// The count of ducklings on the floor sets its slot; past four, it walks off screen
		// instead.
		StartCoroutine(MoveToRightAnimation(snowgiesInFloor, snowgiesInFloor > 4));
	}



	protected override IEnumerator MoveToRightAnimation(int position, bool outCamera = false)
	{
		Vector3 currentPosition = transform.position;
		// A slot's x is (7.2 − 0.8·position)/scale, e.g. slot 3 at scale 1 gives 4.8; off screen
		// it is a fixed 25, with no scaling.
		Vector3 targetPosition = new Vector3(outCamera ? 25f : (7.2f - position * 0.8f) / Level.Instance.SelectedLevel.scale, transform.position.y, zPosFalling - counter / 2f);
		if (targetPosition.x > currentPosition.x)
		{
			// Moves at 2 units per second: 4 units to go takes 2 s. If the target is not to the
			// right, it snaps there without moving.
			float timeAnim = (targetPosition.x - currentPosition.x) / 2;
			float timeAcum = 0;

			// Clearing startExitAnimation cuts the walk short, and the position then snaps to the
			// target.
			while (timeAcum < timeAnim && startExitAnimation)
			{
				transform.position = Vector3.Lerp(currentPosition, targetPosition, timeAcum / timeAnim);
				timeAcum += Time.deltaTime;

				yield return null;
			}
		}

		transform.position = targetPosition;
		transform.localRotation = Quaternion.Euler(Vector3.zero);

		if (outCamera)
		{
			// Ducklings sent off screen are destroyed and never reach the floor idle.
			Destroy(gameObject);
			yield break;
		}
		IdleFloor();
		_inRight = true;
	}
}
