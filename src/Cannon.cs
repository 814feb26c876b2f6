using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Aims the rotator from horizontal finger drags, previews the shot path and fires pooled balls
/// along it. ShootAll sweeps the barrel across its range and fires the whole remaining load.
/// </summary>
public class Cannon : MonoBehaviour
{
	public Transform rotator;
	public Transform spawner;
	public float shootDelay = 0.5f;
	public LensFlare superAimFlare;
	public float superAimFlareBrightness;
	public int defaultSimulatedBounces = 1;
	public float lineRefreshPeriod = 0.033333335f;
	public TrajectoryDrawer drawer;
	public BallPool pool;

	public GameObject shootParticle;
	private ParticleSystem _shotParticles;

	public bool locked = false;

	/// <summary>
	/// Static, so it is shared by every Cannon and recreated in each Awake. Every fired ball pushes
	/// its type here, sweep shots included.
	/// </summary>
	public static Stack<BallType> ballTypesRecord;

	private bool _drawLine = true;

	public bool DrawLine
	{
		set
		{
			_drawLine = value;
		}
	}

	//Shoot all balls usefull vars
	public GameObject indicators;
	public float ballShootingAnimDuration = 0.15f; 
	public float startShootingAnimDuration = 0.5f;
	public int maxBallsWithoutCollect = 5;
	[System.NonSerialized]
	public bool shootingAllLoad = false;
	public AnimationCurve endAnimCurve;
	public AnimationCurve shotallAcceleration;
	private float shootAllSpeedModifier = 0.55f;
	//Shoot all balls usefull vars end

	public bool verticalControl = true;
	/// <summary>
	/// The sweep keeps to 91..269 degrees, while manual aim is clamped to the wider 85..275 range.
	/// </summary>
	public const float MIN_ANGLE = 91f;
	public const float MAX_ANGLE = 269f;
	public const float MIN_ANGLE_USER = 85f;
	public const float MAX_ANGLE_USER = 275f;
	 // Use this for initialization
	void Awake()
	{
		ballTypesRecord = new Stack<BallType>();
	}

	private Vector2 _aimPosition;

	void Start()
	{
		Messenger.AddListener<Vector3>("FingerMoved", OnFingerMoved);
		Messenger.AddListener("DragFinished", OnDragFinished);
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
		Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.AddListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
		// The preview uses the same speed that ShootBall gives each ball, so the drawn line
		// matches the real shot.
		drawer.maxVelocity = FIREPOWER;

		verticalControl = Singleton<AppConfig>.Instance.VerticalControl;
		//If introtutorial and charachter animations enabled
		if(Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW && IntroTutorial.IsCharacterIntro())
		{
			introTutorial.CannonLoaded(GetComponent<Animator>());
		}
		else
		{
			GetComponent<Animator>().enabled = false;
		}

		screenWidthInches = Screen.width / Screen.dpi;
		Debug.Log("Screen width (inches): " + screenWidthInches + "  DPI: " + Screen.dpi);

		if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW) lineRefreshPeriod *= 1.5f;
		else if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW) lineRefreshPeriod *= 2f;

		Transform particles = (Instantiate(shootParticle) as GameObject).transform;
		particles.parent = spawner;
		particles.localPosition = Vector3.zero;
		particles.localEulerAngles = new Vector3(90f, 0f, 0f);
		_shotParticles = particles.GetComponent<ParticleSystem>();

		indicators.transform.localScale *= Level.Instance.SelectedLevel.scale;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);
		Messenger.RemoveListener("DragFinished", OnDragFinished);
		Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
		Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
		Messenger.RemoveListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
	}

	private float _dragTime;
	private bool _dragging;
	private float screenWidthInches;
	public AnimationCurve initialDragCurve;
	public AnimationCurve screenSizeMultiplierCurve;
	public IntroTutorial introTutorial;

	public GameObject dummyBall;
	public GameObject dummyShootParticle;
	private List<GameObject> _dummyBalls;

	public float RotatorAngularSpeed
	{
		get;
		private set;
	}

	public float DragAmount
	{
		get;
		private set;
	}

	public float DragSpeed
	{
		get;
		private set;
	}

	public float initialDragDuration = 0.1f;

	public float zoomingGlassFactor = 4f;

	void Update()
	{
		if(RotatorAngularSpeed != 0)
		{
			// Adds the frame's accumulated speed once, then zeroes it so the same drag is never
			// applied twice. The clamp range does not cross 0/360, so Unity's 0..360 euler reading
			// needs no wrapping.
			rotator.localEulerAngles = new Vector3(0f, 0f, Mathf.Clamp(rotator.localEulerAngles.z + RotatorAngularSpeed, MIN_ANGLE_USER, MAX_ANGLE_USER));
			RotatorAngularSpeed = 0f;
		}

		if(_drawLine) drawer.DrawLong(Vector3.Normalize((spawner.position - rotator.position)) * FIREPOWER);
	}

	/// <summary>
	/// OnFingerMoved sets _dragging each frame the finger moves. Clearing it here means a still
	/// frame zeroes drag speed and amount, and _dragTime only grows over consecutive moving frames.
	/// </summary>
	void LateUpdate()
	{
		if(_dragging)
			_dragTime += Time.deltaTime;
		else
		{
			DragSpeed = 0f;
			DragAmount = 0f;
		}
		_dragging = false;
	}

	private void OnFingerMoved(Vector3 fingerDelta)
	{
		_drawLine = RemainingBalls() > 0;

		_dragging = true;

		// A zero delta still counts as dragging, which blocks Shoot, but leaves the rotation
		// unchanged.
		if(fingerDelta.magnitude == 0) return;

		DragAmount = fingerDelta.x;

		// Scales the delta to a 264 dpi reference: on a 132 dpi screen a delta of 3 becomes 6. A
		// dpi of 0 (unknown) is left unscaled.
		if(Screen.dpi > 0f && Screen.dpi < 264f)
			DragAmount *= 264f / Screen.dpi;

		DragSpeed = DragAmount / Time.deltaTime;

		
		float multiplier = screenSizeMultiplierCurve.Evaluate(Mathf.Abs(DragSpeed));
		
		// 1 + (x - 1) is just x. With initialDragDuration 0.1 the curve is read at 0.5 after 0.1 s
		// and at 1 after 0.2 s of dragging.
		multiplier *= 1f + (initialDragCurve.Evaluate(_dragTime / initialDragDuration * 0.5f) - 1f); 

		// With the zooming glass shown, the default factor 4 makes aiming four times finer.
		if(ZoomingGlass.visible)
			multiplier *= 1f / zoomingGlassFactor;

		RotatorAngularSpeed = DragAmount * multiplier;
		// Called directly so the new angle and the trajectory line apply in this same frame.
		Update();
	}

	private void OnDragFinished()
	{
		_dragTime = 0f;
	}

	/// <summary>
	/// Drops any pending drag speed so the next Update does not add it on top of the forced angle.
	/// </summary>
	public void SetRotation(float angle)
	{
		_dragging = false;
		RotatorAngularSpeed = 0;
		rotator.rotation = Quaternion.Euler(0f, 0f, angle);
	}

	private void OnCannonLoseFocus(bool loseFocus)
	{
		_drawLine = !loseFocus;
	}

	public Vector3 GetDrawLongData()
	{
		return Vector3.Normalize(spawner.position - rotator.position) * FIREPOWER;
	}

	public static float FIREPOWER = 11.01391f;

	/// <summary>
	/// The preview starts with the first starting power-up's look, or NORMAL when there are none.
	/// </summary>
	public void Initialize(int numBalls, List<Booster> startingPowerUps = null)
	{
		pool.Initialize(numBalls, startingPowerUps);

		drawer.ChangeConfig((startingPowerUps != null && startingPowerUps.Count > 0) ? GetBallType(startingPowerUps[0])
		                    : BallType.NORMAL, false);
		drawer.DrawLong(Vector3.Normalize(spawner.position - rotator.position) * FIREPOWER);
	}

	/// <summary>
	/// Boosters missing from the switch fall back to NORMAL.
	/// </summary>
	public static BallType GetBallType(Booster booster)
	{
		BallType type = BallType.NORMAL;

		switch(booster)
		{
		case Booster.doubleBall:
			type = BallType.DOUBLE_BALL;
			break;
		case Booster.fireBall:
			type = BallType.FIRE;
			break;
		case Booster.growingBall:
			type = BallType.GROWING;
			break;
		case Booster.gummyBall:
			type = BallType.GUMMY;
			break;
		case Booster.scoreMultBall:
			type = BallType.SCORE_MULTIPLIER;
			break;
		case Booster.shockWaveBall:
			type = BallType.SHOCKWAVE;
			break;
		}

		return type;
	}

	public int RemainingBalls()
	{
		return pool.RemainingBalls();
	}

	public void AddBall()
	{
		pool.AddBall(BallType.NORMAL);
	}

	private void OnPowerUpSelected(PowerUpType powerUp)
	{
		if(powerUp == PowerUpType.SUPER_AIM)
		{
			drawer.superAim = true;
			drawer.DrawLong(GetDrawLongData());
			superAimFlare.brightness = superAimFlareBrightness;
		}
	}

	private void OnBallDied(Ball ball, bool normalDeath)
	{
		_drawLine = RemainingBalls() > 0;
	}

	private float lastShootTime = 0f;

	public bool Shoot()
	{
		// Uses unscaled time, so the delay holds when timeScale changes. lastShootTime moves only
		// when the pool actually handed out a ball.
		if(!_dragging && Time.unscaledTime - lastShootTime >= shootDelay && !locked && !shootingAllLoad && ShootBall())
		{
			lastShootTime = Time.unscaledTime;
			return true;
		}

		return false;
	}

	private bool ShootBall()
	{
		// Returns whatever pool.GetBall returns; the callback sets up the ball it hands out.
		return pool.GetBall((GameObject ballInstance) =>
		{
			ballInstance.layer = LayerMask.NameToLayer("Ball");
			
			ballInstance.transform.position = spawner.position;
			
			Ball ball = ballInstance.GetComponent<Ball>();

			ballTypesRecord.Push(ball.type);

			ball.onScene = true;
			
			if(ball.trail != null) ball.trail.SetActive(true);
			
			ball.simulatedBounces = drawer.superAim && drawer.simulateMoveIfSuperAim ? drawer.superAimSteps : defaultSimulatedBounces;
			
			ball.RigidBody.isKinematic = true;

			ball.Collider.enabled = false;
			
			ball.simulated = true;
			
			
			ball.originSegmentPoint = ball.lastPosition = spawner.position;
			// The same vector the preview draws, so the ball starts along the shown line.
			ball.initialVelocity = ball.lastVelocity = Vector3.Normalize(spawner.position - rotator.position) * FIREPOWER;
			
			ball.transform.localScale *= Level.Instance.SelectedLevel.scale;
			// Read after scaling, from lossyScale, so it is in world units. A collider radius of
			// 0.5 at lossy scale 0.8 gives 0.4.
			ball.radius = ((ball.transform.lossyScale.x)  * ball.Collider.radius);

			ball.step = 0;

			_shotParticles.Play();

			// Sweep shots skip the BallShot/BallInScene broadcasts and the line hiding, and add
			// shootAllScore each instead.
			if(!shootingAllLoad)
			{
				Messenger.Broadcast("BallShot", ballInstance);		
				Messenger.Broadcast("BallInScene", ballInstance);
				
				_drawLine = false;
				
				drawer.Hide(pool.RemainingBalls() == 0 ? false : true);
			}
			else
			{
				GameController.instance.scoreManager.AddScore((int)ScoreManager.GetDictionaryFromCategory("misc")["shootAllScore"], false);
				
			}

			if(SoundManager.Instance.GameSounds != null)
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.cannonShoots);

			if(drawer.superAim)
				StartCoroutine(FadeLensFlare(1f));

			// Super aim lasts a single shot.
			drawer.superAim = false; 

			List<GameObject> balls = pool.GetBalls();
			// The preview switches to the type of the next ball in the pool.
			if(balls.Count > 0) drawer.ChangeConfig(balls[0].GetComponent<Ball>().type, false);
		});
	}

	public void ShootAll()
	{
		if(shootingAllLoad || RemainingBalls() <= 0) return;
		
		// Set before the coroutine starts, so Shoot and another ShootAll are refused at once.
		shootingAllLoad = true;

		StartCoroutine(ShootAllCoroutine());
	}

	/// <summary>
	/// First turns every booster left in the pool into a normal ball for bonus points. It then
	/// brings the barrel inside 91..269 and sweeps toward the far limit, firing at evenly spaced
	/// angles.
	/// </summary>
	private IEnumerator ShootAllCoroutine()
	{
		pool.shootingAllLoad = true;
		drawer.ChangeConfig(BallType.NORMAL, true);

		// The list is re-read on every pass because ReplaceBall changes the pool.
		for(int i = 0; i < pool.GetBalls().Count; ++i)
		{
			GameObject ball = pool.GetBalls()[i];
			Ball ballComponent = ball.GetComponent<Ball>();

			if(ballComponent.type != BallType.NORMAL)
			{
				Color? ballColor = null;
				foreach(DrawerConfig config in drawer.drawerConfigs)
				{
					if(config.ballType == ballComponent.type)
					{
						ballColor = config.tintColor;
						break;
					}
				}

				int bonusScore = (int)ScoreManager.GetDictionaryFromCategory("misc")["remainingBoosterBonus"];
				GameController.instance.scoreManager.AddScore(bonusScore, false);
				// The bonus always counts; the floating score is shown only above MEDIUM quality.
				if(Singleton<AppConfig>.Instance.Quality > QualityLevel.MEDIUM)
					GameController.instance.scoreManager.ShowScore(ball.transform.position, bonusScore, false, false, ballColor, true);

				GameObject newBall = GameObject.Instantiate(GameController.instance.specialShotsManager.tileToBooster.normalBallPrefab) as GameObject;

				pool.ReplaceBall(ball, newBall);

				yield return new WaitForSeconds(0.25f);
			}
		}
		
		// From here on, player drags no longer turn the barrel during the sweep.
		Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);
		
		int index = 0;
		float initialAngle = rotator.localEulerAngles.z;
		float accum = 0f;
		// RotateTowards moves at most 1 degree per frame for about one second; from 85 only 6
		// degrees are needed.
		if(initialAngle < MIN_ANGLE)
		{
			while(accum < 1f)
			{
				accum += Time.deltaTime;
				rotator.rotation = Quaternion.RotateTowards(rotator.rotation, Quaternion.Euler(0f, 0f, MIN_ANGLE), 1f);
				yield return null;
			}
		}
		else if(initialAngle > MAX_ANGLE)
		{
			while(accum < 1f)
			{
				accum += Time.deltaTime;
				rotator.rotation = Quaternion.RotateTowards(rotator.rotation, Quaternion.Euler(0f, 0f, MAX_ANGLE), 1f);
				yield return null;
			}
		}
		
		float[] shotAngles = new float[RemainingBalls()];
		float farthestAngle = 0f;
		
		// Aimed below 180, the sweep runs toward 269; otherwise it runs toward 91.
		if(rotator.localEulerAngles.z < 180)
			farthestAngle = MAX_ANGLE;
		else
			farthestAngle = MIN_ANGLE;
		
		initialAngle = rotator.localEulerAngles.z;

		accum = 0f;
		// With many balls, the barrel first swings to the near limit so the sweep covers the whole
		// range. It takes startShootingAnimDuration per 80 degrees: from 150 down to 91 at 0.5 s
		// that is 59 * 0.5 / 80, about 0.37 s.
		if(RemainingBalls() > maxBallsWithoutCollect)
		{
			float nearestAngle = 0f;
			
			if(farthestAngle == MIN_ANGLE)
				nearestAngle = MAX_ANGLE;
			else
				nearestAngle = MIN_ANGLE;

			float toStartDuration = 0f;

			if(nearestAngle == MIN_ANGLE)
				toStartDuration = (rotator.eulerAngles.z - MIN_ANGLE) * startShootingAnimDuration / 80f;	
			else
				toStartDuration = (MAX_ANGLE - rotator.eulerAngles.z) * startShootingAnimDuration / 80f;

			// A zero duration jumps straight to the curve's end.
			float toStartDurationPercent = toStartDuration == 0f ? float.MaxValue : 1f / toStartDuration;
			
			while(accum <= toStartDuration)
			{
				accum += Time.deltaTime;
				rotator.eulerAngles = new Vector3(rotator.localEulerAngles.x, rotator.localEulerAngles.y, Mathf.Lerp(initialAngle, nearestAngle, endAnimCurve.Evaluate(accum * toStartDurationPercent)));
				yield return null;
			}
		}
		
		float step = 0f;
		
		// From 150 toward 269 with 4 balls, step is 29.75, giving 150, 179.75, 209.5 and 239.25. A
		// single ball splits the span in two and fires at 209.5.
		if(RemainingBalls() <= 1)
			step = -1f * (rotator.localEulerAngles.z - farthestAngle) / (RemainingBalls() + 1.0f);
		else
			step = -1f * (rotator.localEulerAngles.z - farthestAngle) / RemainingBalls();
		
		for(int i = 0; i < shotAngles.Length; ++i)
		{
			if(shotAngles.Length == 1)
				shotAngles[i] = rotator.localEulerAngles.z + step * (i + 1);
			else
				shotAngles[i] = rotator.localEulerAngles.z + step * i;
		}
		
		float duration = 0f;
		
		// Smoothing time is ballShootingAnimDuration per 180 degrees of remaining travel.
		if(farthestAngle == MIN_ANGLE)
			duration = (rotator.eulerAngles.z - MIN_ANGLE) * ballShootingAnimDuration / 180f;	
		else
			duration = (MAX_ANGLE - rotator.eulerAngles.z) * ballShootingAnimDuration / 180f;

		float angleVelocity = 0f;
		float zAngle = 0f;

		// The curve is keyed by remaining ball count; AccelerateShootAll shrinks the result
		// further.
		shootAllSpeedModifier = shotallAcceleration.Evaluate(RemainingBalls());

		if(farthestAngle == MIN_ANGLE)
		{
			// SmoothDampAngle only approaches its target of 91 (1 + 90). The loop therefore ends
			// at 95 instead of waiting to reach it.
			while(rotator.eulerAngles.z > 95f)
			{
				if(index < shotAngles.Length)
				{
					// Fires once the barrel has passed the next angle, at most one ball per frame.
					if(rotator.eulerAngles.z <= shotAngles[index])
					{
						ShootBall();
						index++;
					}
				}
				zAngle = Mathf.SmoothDampAngle(rotator.localEulerAngles.z - 90f, 1f, ref angleVelocity, duration * shootAllSpeedModifier);
				rotator.eulerAngles = new Vector3(rotator.localEulerAngles.x, rotator.localEulerAngles.y, zAngle + 90f);
				
				yield return null;
			}
		}
		else
		{
			while(rotator.eulerAngles.z <= 265f)
			{
				if(index < shotAngles.Length)
				{
					if(rotator.eulerAngles.z >= shotAngles[index])
					{
						ShootBall();
						index++;
					}
				}

				// The target 179 + 90 is 269; the loop ends at 265 for the same reason as above.
				zAngle = Mathf.SmoothDampAngle(rotator.localEulerAngles.z - 90f, 179f, ref angleVelocity, duration * shootAllSpeedModifier) + 90f;
				rotator.eulerAngles = new Vector3(rotator.localEulerAngles.x, rotator.localEulerAngles.y, zAngle);
				
				yield return null;
			}
		}
		
		if(index < shotAngles.Length)
			while(index < shotAngles.Length)
		{
			ShootBall();
			index++;

			yield return new WaitForSeconds(0.1f);
		}

		shootingAllLoad = false;

	}

	public void AccelerateShootAll()
	{
		// A smaller modifier shortens the SmoothDamp time, so the sweep finishes faster.
		shootAllSpeedModifier *= 0.60f;
	}

	public void SetFlare(bool state)
	{
		superAimFlare.gameObject.SetActive(state);
	}

	/// <summary>
	/// Linear fade from superAimFlareBrightness to 0 over duration seconds, ending exactly at 0.
	/// </summary>
	private IEnumerator FadeLensFlare(float duration)
	{
		float t = 0f;
		while(t <= 1f)
		{
			superAimFlare.brightness = Mathf.Lerp(superAimFlareBrightness, 0f, t);
			t += (Time.deltaTime / duration);

			yield return null;
		}

		superAimFlare.brightness = 0f;
	}

	/// <summary>
	/// Disabling also plays at 6x speed so existing particles clear sooner. GetComponentsInChildren
	/// includes the root, so it is set twice.
	/// </summary>
	void EnableEmission(ParticleSystem particles, bool enable)
	{
		if(particles != null)
		{
			ParticleSystem.EmissionModule emissionAux = particles.emission;
			emissionAux.enabled = enable;
			
			particles.playbackSpeed = enable ? 1 : 6;
			
			ParticleSystem[] allParticles = particles.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem p in allParticles)
			{
				emissionAux = p.emission;
				emissionAux.enabled = enable;
				p.playbackSpeed = enable ? 1 : 6;
			}
		}
	}

	/// <summary>
	/// Only alpha changes; RGB stays as it was at the start. A time of 0 or less skips straight to
	/// the target alpha.
	/// </summary>
	private IEnumerator FadeSprite(SpriteRenderer renderer, float target, float time)
	{
		if(renderer != null)
		{
			float elapsedTime = 0f;
			
			Color originalColor = renderer.color;
			
			float origin = originalColor.a;
			
			while(elapsedTime < time)
			{			
				Color newColor = new Color(originalColor.r, originalColor.g, originalColor.b, Mathf.Lerp(origin, target, elapsedTime / time));
				renderer.color = newColor;

				yield return null;
				
				elapsedTime += Time.deltaTime;
			}
			
			Color targetColor = new Color(originalColor.r, originalColor.g, originalColor.b, target);
			renderer.color = targetColor;
		}
		else yield return null;
	}

	public void StopDummyBallsIntroTutorial()
	{
		if(_dummyBalls != null)
		{
			for(int i = 0; i < _dummyBalls.Count; ++i)
			{
				// Entries can already be destroyed elsewhere.
				if(_dummyBalls[i] != null)
					Destroy(_dummyBalls[i]);
			}

			_dummyBalls = null;
		}
	}

	/// <summary>
	/// Tutorial-only shot: an unpooled ball pushed by a 500-unit force along the barrel. It gets a
	/// fresh particle instance each call.
	/// </summary>
	public void ShootDummyBall()
	{
		if(_dummyBalls == null)
			_dummyBalls = new List<GameObject>();

		GameObject dummy = Instantiate(dummyBall) as GameObject;
		_dummyBalls.Add(dummy);

		Transform dummyTransform = dummy.transform;
		dummyTransform.position = spawner.position;
		dummyTransform.GetChild(0).gameObject.SetActive(true);

		GameObject particles = Instantiate(dummyShootParticle) as GameObject;
		particles.transform.parent = spawner;
		particles.transform.localPosition = Vector3.zero;
		particles.transform.localEulerAngles = new Vector3(90f, 0f, 0f);

		dummy.GetComponent<Rigidbody2D>().AddForce(Vector3.Normalize(spawner.position - rotator.position) * 500f);

		if(SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.cannonShoots);

		drawer.DisableDrawerRenderer();
	}
}
