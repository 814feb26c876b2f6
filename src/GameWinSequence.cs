using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays the level-win effects. Play only acts on its first call because _animated is never reset.
/// </summary>
public class GameWinSequence : MonoBehaviour {
	public ParticleSystem[] explosionParticles;
	public Animator bonusIntroAnimator;
	public Color backgroundWinColor;

	public GameObject hitParticles;
	public GameObject ballParticles;
	public GameObject burstParticles;
	public GameObject finalParty;
	public Snowflake[] snowflakes;

	public float slowMotionTimeScale = 0.001f;
	public float slowMotionChangeTime = 0.1f;
	public float backgroundColorChangeTime = 0.35f;
	bool _animatingFinalPArty;
	Animator _animator;
	bool _animated;
	bool _waiting;
	GameObject ballParticleInstance;
	int snowflakesLighted;
	public Renderer[] snowflakesRenderers;

	/// <summary>
	/// On LOW quality, every snowflake renderer gets the lighter fade material before Start or any
	/// drawing.
	/// </summary>
	void Awake() 
	{
		if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
		{
			var mat = Resources.Load<Material>("OnDemand/Material/Snowflake_Fade_Low");
			for (int i = 0; i < snowflakesRenderers.Length; i++)
			{
				snowflakesRenderers[i].material = mat;
			}
		}
	}

	void Start(){
		Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.AddListener( "TimeScaleUpdated", UpdateAnimatorsAndParticlesSpeeds );
		_animator = GetComponent<Animator>();

		// Kept hidden until StartAnimation activates it for the popup.
		bonusIntroAnimator.gameObject.SetActive( false );
	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.RemoveListener( "TimeScaleUpdated", UpdateAnimatorsAndParticlesSpeeds );
	}

	void GameWinSequenceFinished() {
		Messenger.Broadcast( "GameWinSequenceFinished" );
	}

	public bool AnimatingFinalParty
	{
		get { return _animatingFinalPArty; }
	}

	public bool Waiting
	{
		get { return _waiting; }
		set { _waiting = value; }
	}
	#region PublicMethods
	/// <summary>
	/// hole is 1-based, so IlluminateHole(1) lights snowflakes[0]. Nothing happens when fewer than
	/// five snowflakes are assigned.
	/// </summary>
	public void IlluminateHole(int hole){
		if (snowflakes.Length < 5)
		{
			Debug.LogWarning("There is some snowflake reference null.");
			return;
		}
		snowflakes[hole-1].IlluminateHole();
	}

	public void Play(GameObject collisionableObject, Ball ball){
		if(!_animated) {
			_animated = true;
			// Waiting must be true for OnAllSnowFlakeLighted to start the final party.
			_waiting = true;

			Messenger.Broadcast<bool>("CannonLoseFocus", true);
			if ( Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW )
			{ 
				if(collisionableObject != null) {
					GameObject particle = Instantiate(hitParticles) as GameObject;
					particle.transform.position = collisionableObject.transform.position;
					// Offsets the slow motion started later. With the default 0.001 the speed is
					// 1/0.001 = 1000.
					particle.GetComponent<ParticleSystem>().playbackSpeed = 1f / slowMotionTimeScale;
				}

				if ( ball != null )
				{
					// Añadimos partículas a la bola.
					ballParticleInstance = Instantiate(ballParticles) as GameObject;
					ballParticleInstance.transform.parent = ball.transform;
					ballParticleInstance.transform.localPosition = Vector3.zero;
					// Marks this ball so OnBallInTheHole detaches and fades these particles.
					ball.lastBall = true;
				}
			}

			if ( Level.Instance.SelectedLevel.codifiedIndex == -131071 || Level.Instance.SelectedLevel.codifiedIndex == 1 )
			{
				//Aumentamos el tamaño de los copos de nieve:
				for ( int i = 0, n = snowflakes.Length; i < n; i++ )
				{
					snowflakes[i].GetComponent<CircleCollider2D>().radius *= 2f;
				}
			}

			// Invoke counts scaled time, so the 0.3 s delay is measured before the time scale
			// drops.
			Invoke ("StartAnimation", 0.3f);
		}
	}

	public void BurstSnowflake(int index) {
		snowflakes[index].Burst();
	}
	#endregion


	void StartAnimation () {
		if ( Singleton<AppConfig>.Instance.goalReminderConfig.showAtEnd)
		{
			// Ejecuta la animación de win sequence + la animación de mostrar la "e" (si corresponde)
			GameController.instance.uIController.goalReminderPopover.PlayWinAnimation();
		}
		else
		{
			// Muestra la animación del freefall.
			StartCoroutine( GameController.instance.ChangeTimeScale( slowMotionTimeScale, slowMotionChangeTime ) );
			bonusIntroAnimator.gameObject.SetActive( true );
			bonusIntroAnimator.Play ("LetItRollPopUp");
			// Invoke counts scaled time, so once the slowdown applies, this 0.21 s lasts longer in
			// real time.
			Invoke( "PlayFreeFallSound", 0.21f );
		}
	}

	private void PlayFreeFallSound()
	{
		if ( SoundManager.Instance.GameSounds != null )
		{
			SoundManager.Instance.PlayOneShot( SoundManager.Instance.GameSounds.freeFallAppears, 1.0f );
		}
	}

	public void LaunchSnowflakes() {
		_animator.Play("GameWin");
	}

	public void RestoreTimeScale()
	{
		StartCoroutine( GameController.instance.ChangeTimeScale( 1f, slowMotionChangeTime ) );
	}

	#region Update Animations
	/// <summary>
	/// Runs on every TimeScaleUpdated so these effects keep their real-time pace. A time scale of
	/// 0.001 gives speed 1000.
	/// </summary>
	void UpdateAnimatorsAndParticlesSpeeds()
	{
		foreach(ParticleSystem ps in explosionParticles) {
			ps.playbackSpeed = 1f/ Time.timeScale;
		}
		bonusIntroAnimator.speed = 1f/ Time.timeScale;
		_animator.speed = 1f/ Time.timeScale;
	}
	#endregion
	void OnBallInTheHole(Hole hole, Ball ball) {
		if(ball.lastBall && ballParticleInstance != null) {
			// Unparented so the particles are no longer carried by the ball.
			ballParticleInstance.transform.parent = null;

			// No borramos de golpe el particle para que tenga un delay
			ParticleSystem[] ps = ballParticleInstance.GetComponentsInChildren<ParticleSystem>();
			for (int i =0; i < ps.Length; i++)
			{
				ParticleSystem.EmissionModule e = ps[i].emission;
				// Stopping emission lets live particles fade out during the 2 s before Destroy.
				e.enabled = false;
			}

		   Destroy(ballParticleInstance, 2);
		}
	}

	public void BurstSnowflakes() {
		_animator.Play("SmallSnowflakesBurst");
	}

	/// <summary>
	/// Squashes x to 0 over 0.3 s of scaled time, lerping from the current scale. Spawns the burst
	/// particles once, after 0.15 s.
	/// </summary>
	IEnumerator AnimateBurstSnowflake(Snowflake snowflake) {
		bool animated = false;
		float maxTime = 0.3f;
		float time = 0f;
		while(time < maxTime) {
			yield return null;
			time += Time.deltaTime;
			snowflake.gameObject.transform.localScale = Vector3.Lerp(snowflake.transform.localScale, new Vector3(0f, 1f, 1f), time/maxTime);

			if(time > maxTime*0.5f && !animated) {
				GameObject burstParticle = Instantiate(burstParticles) as GameObject;
				burstParticle.transform.position = snowflake.transform.position;
				animated = true;
			}
		}
	}

	public void OnAllSnowFlakeLighted() {
		snowflakesLighted ++;
		// Fires on every fifth call (5, 10, ...) while Waiting. Clearing Waiting makes later
		// multiples do nothing unless Waiting is set again.
		if (snowflakesLighted % 5 == 0 && Waiting)
		{
			_animatingFinalPArty = true;
			_waiting = false;

			for(int i =0; i < snowflakes.Length; i++) {
				Snowflake s = snowflakes[i];
				s.AllSnowflakesHit();
				// Balls can no longer hit the snowflakes once the finale starts.
				s.GetComponent<CircleCollider2D>().enabled = false;
			}
			
			if ( SoundManager.Instance.GameSounds != null )
			{
				SoundManager.Instance.PlayOneShot( SoundManager.Instance.GameSounds.finalMagic, 1.0f );
			}
			_animator.Play("SmallSnowflakesFusion");
	
			StartCoroutine(GameController.instance.elsaController.DoPowerUp("Bonus", null, 0f, 1.25f));
			Instantiate(finalParty);
		}
	}
}
