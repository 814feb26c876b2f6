using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Slow-motion zoom on the shot that is about to win. Once the game mode hands it the last goals
/// (ActivateEffectCheck), every ball in play asks for a prediction at launch and after each bounce.
/// When the game mode finds the last goal on a ball's path it calls ZoomIn: the camera closes in
/// on that goal and time slows (less for a near miss); ZoomOut brings both back.
/// </summary>
public class FinalBounceEffect : MonoBehaviour
{
	public int predictionPoints = 90;
	public float predictionTimeStep = 0.033f;

	public float zoomSize = 3f;
	public float almostZoomSize = 4f;
	public float slowMotionTimeScale = 0.25f;
	public float almostTimeScale = 0.5f;
	public float zoomTime = 0.3f;

	public bool IsZoomed { get; private set; }
	public Ball WinningBall { get; private set; }

	private List<CollisionableObject> _goals;
	private CollisionableObject _target;
	private bool _sure;
	private Camera _camera;
	private Vector3 _cameraPosition;
	private float _cameraSize;
	private Coroutine _cameraRoutine;
	private Coroutine _timeRoutine;

	void Start()
	{
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
		Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
		Messenger.AddListener("GameWon", OnGameEnded);
		Messenger.AddListener<int, float>("GameLost", OnGameLost);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
		Messenger.RemoveListener<GameObject>("BallInScene", OnBallInScene);
		Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
		Messenger.RemoveListener("GameWon", OnGameEnded);
		Messenger.RemoveListener<int, float>("GameLost", OnGameLost);

		// Leaving the level mid-zoom must not carry the slow motion into the next scene.
		if (IsZoomed)
			Time.timeScale = 1f;
	}

	private void OnLevelLoaded(Camera mainCamera)
	{
		_camera = mainCamera;
		_cameraPosition = mainCamera.transform.position;
		_cameraSize = mainCamera.orthographicSize;
		GameController.instance.gameMode.finalBounceEffect = this;
	}

	/// <summary>
	/// From now on predictions look for these goals, starting with the balls already in play.
	/// </summary>
	public void ActivateEffectCheck(List<CollisionableObject> goals)
	{
		_goals = goals;
		foreach (Ball ball in GameController.instance.ballsAlive)
			RecalculatePrediction(ball);
	}

	public void RecalculatePrediction(Ball ball)
	{
		if (_goals != null && _goals.Count > 0 && ball != null && ball.onScene && !GameController.instance.GameWon)
			ball.PredictTrajectory(predictionPoints, _goals, predictionTimeStep);
	}

	/// <summary>
	/// Zooms on goal, which ball reaches at point index of its prediction; sure is false for a
	/// near miss. The first zoom of a run broadcasts FinalBounceEffectZoomIn.
	/// </summary>
	public void ZoomIn(Ball ball, CollisionableObject goal, int index, bool sure = true)
	{
		if (ball == null || goal == null || (IsZoomed && WinningBall == ball && _target == goal && _sure == sure))
			return;

		if (!IsZoomed)
		{
			Messenger.Broadcast("FinalBounceEffectZoomIn");
			if (SoundManager.Instance.GameSounds != null)
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.zoomIn);
		}

		IsZoomed = true;
		WinningBall = ball;
		_target = goal;
		_sure = sure;

		Vector3 focus = goal.transform.position;
		Move(new Vector3(focus.x, focus.y, _cameraPosition.z), sure ? zoomSize : almostZoomSize, sure ? slowMotionTimeScale : almostTimeScale, false);
	}

	/// <summary>
	/// Brings the camera and time back, at once when immediate.
	/// </summary>
	public void ZoomOut(bool immediate = false)
	{
		if (!IsZoomed)
			return;

		IsZoomed = false;
		WinningBall = null;
		_target = null;

		if (SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.zoomOut);

		Move(_cameraPosition, _cameraSize, 1f, immediate);
	}

	private void Move(Vector3 position, float size, float timeScale, bool immediate)
	{
		if (_cameraRoutine != null)
			StopCoroutine(_cameraRoutine);
		if (_timeRoutine != null)
			StopCoroutine(_timeRoutine);

		_cameraRoutine = StartCoroutine(MoveCamera(position, size, immediate ? 0f : zoomTime));
		_timeRoutine = StartCoroutine(GameController.instance.ChangeTimeScale(timeScale, immediate ? 0f : zoomTime));
	}

	/// <summary>
	/// Eases the camera in real time, so the slow motion doesn't slow the zoom.
	/// </summary>
	private IEnumerator MoveCamera(Vector3 position, float size, float time)
	{
		Vector3 fromPosition = _camera.transform.position;
		float fromSize = _camera.orthographicSize;
		float elapsed = 0f;
		while (elapsed < time)
		{
			float t = Mathf.SmoothStep(0f, 1f, elapsed / time);
			_camera.transform.position = Vector3.Lerp(fromPosition, position, t);
			_camera.orthographicSize = Mathf.Lerp(fromSize, size, t);
			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}
		_camera.transform.position = position;
		_camera.orthographicSize = size;
		_cameraRoutine = null;
	}

	private void OnBallInScene(GameObject ball)
	{
		RecalculatePrediction(ball.GetComponent<Ball>());
	}

	private void OnBallDied(Ball ball, bool normalDeath)
	{
		if (ball == WinningBall)
			ZoomOut();
	}

	private void OnGameEnded()
	{
		_goals = null;
		ZoomOut();
	}

	private void OnGameLost(int score, float remainingGoals)
	{
		OnGameEnded();
	}
}
