using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns queued cannon balls into boosters and places booster tiles. It holds the ball prefabs
/// for every type, converts the ball a booster lands on, keeps balls locked while a batch of
/// boosters is still flying, awards special shots (points and a booster carried by a message)
/// and puts a weighted booster tile on every free PowerupCandidate of the level.
/// </summary>
public class TileToBooster : MonoBehaviour
{
	public GameObject normalBallPrefab;
	public GameObject fireBallPrefab;
	public GameObject growingBallPrefab;
	public GameObject scoreMultiplierBallPrefab;
	public GameObject gummyBallPrefab;
	public GameObject gummyScoreBallPrefab;
	public GameObject growingFireBallPrefab;
	public GameObject growingScoreMultiplierBallPrefab;

	public GameObject doubleBoosterBallPrefab;
	public GameObject fireBoosterBallPrefab;
	public GameObject growingBoosterBallPrefab;
	public GameObject scoreBoosterBallPrefab;
	public GameObject shockwaveBoosterBallPrefab;

	/// <summary>
	/// Booster tile prefabs (BoosterObject), indexed by Booster.
	/// </summary>
	public GameObject[] boosterTilePrefabs = new GameObject[0];

	/// <summary>
	/// One message prefab per special shot, matched by its specialShot.
	/// </summary>
	public SpecialShotMessage[] specialShotMessages = new SpecialShotMessage[0];
	public SpecialShotsMessageConfig messageConfig;

	private List<Ball> _lockedBalls = new List<Ball>();

	private static readonly Booster[] awardedBoosters = { Booster.doubleBall, Booster.fireBall, Booster.growingBall, Booster.scoreMultBall, Booster.shockWaveBall };

	void Start()
	{
		Messenger.AddListener("StartAnimationEnded", FillCandidates);
		Messenger.AddListener("BoosterCandidateAvailable", OnBoosterCandidateAvailable);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("StartAnimationEnded", FillCandidates);
		Messenger.RemoveListener("BoosterCandidateAvailable", OnBoosterCandidateAvailable);
	}

	/// <summary>
	/// Prefab of a queued ball of this type: booster balls for the booster types, the plain balls
	/// for the others.
	/// </summary>
	public GameObject GetBallPrefab(BallType type)
	{
		switch (type)
		{
		case BallType.DOUBLE_BALL:
			return doubleBoosterBallPrefab;
		case BallType.FIRE:
			return fireBoosterBallPrefab;
		case BallType.GROWING:
			return growingBoosterBallPrefab;
		case BallType.SCORE_MULTIPLIER:
			return scoreBoosterBallPrefab;
		case BallType.SHOCKWAVE:
			return shockwaveBoosterBallPrefab;
		case BallType.GUMMY:
			return gummyBallPrefab;
		default:
			return normalBallPrefab;
		}
	}

	/// <summary>
	/// A ball can take a booster while it waits in the cannon queue, isn't locked and, unless
	/// allowBoosters, is a normal ball.
	/// </summary>
	public bool CheckBoosterCandidateConditions(Ball ball, bool allowBoosters)
	{
		return ball != null && GameController.instance.cannon.pool.GetBalls().Contains(ball.gameObject) && !_lockedBalls.Contains(ball)
			&& (allowBoosters || ball.type == BallType.NORMAL);
	}

	/// <summary>
	/// The queued ball at index if it qualifies, else with searchNext the first one after it that
	/// does; null when none.
	/// </summary>
	public Ball GetBoosterCandidate(int index, bool allowBoosters, bool searchNext)
	{
		List<GameObject> balls = GameController.instance.cannon.pool.GetBalls();
		for (int i = index; i < balls.Count; i++)
		{
			Ball candidate = balls[i].GetComponent<Ball>();
			if (CheckBoosterCandidateConditions(candidate, allowBoosters))
				return candidate;
			if (!searchNext)
				break;
		}
		return null;
	}

	/// <summary>
	/// Replaces a queued ball by a new ball of type in the same place and returns it; null when
	/// the ball is no longer queued. index is where the ball is expected in the queue. Without
	/// instant the booster appear sound plays.
	/// </summary>
	public Ball ReplaceBall(Ball ball, BallType type, bool instant = false, int index = 0)
	{
		if (ball == null)
			return null;

		BallPool pool = GameController.instance.cannon.pool;
		List<GameObject> balls = pool.GetBalls();
		if (index >= balls.Count || balls[index] != ball.gameObject)
			index = balls.IndexOf(ball.gameObject);
		if (index < 0)
			return null;

		_lockedBalls.Remove(ball);
		GameObject newBall = (GameObject)Instantiate(GetBallPrefab(type));
		pool.ReplaceBall(ball.gameObject, newBall);

		if (!instant && SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.boosterAppear);

		return newBall.GetComponent<Ball>();
	}

	public void SetBallLock(Ball ball, bool locked)
	{
		_lockedBalls.Remove(ball);
		if (locked && ball != null)
			_lockedBalls.Add(ball);
	}

	/// <summary>
	/// A new tile of the booster's prefab, or null when the booster has none.
	/// </summary>
	public Transform CreateBoosterTile(Booster booster)
	{
		int index = (int)booster;
		if (index >= boosterTilePrefabs.Length || boosterTilePrefabs[index] == null)
			return null;

		GameObject tile = (GameObject)Instantiate(boosterTilePrefabs[index]);
		tile.transform.SetParent(transform, true);
		return tile.transform;
	}

	/// <summary>
	/// Announces a special shot at place and sends its message, which pays the points on arrival
	/// and then converts the nearest normal queued ball into a random unlocked booster.
	/// </summary>
	public void AwardSpecialShot(Vector3 place, SpecialShot shot)
	{
		Messenger.Broadcast<Vector3, SpecialShot>("ScoredSpecialShot", place, shot);

		Dictionary<string, float> points = ScoreManager.GetDictionaryFromCategory("specialshots");
		string key = shot == SpecialShot.colorDash ? "colordashPoints" : shot == SpecialShot.longShot ? "longshotPoints"
			: shot == SpecialShot.superSlide ? "superslidePoints" : "rimshotMasterPoints";
		int score = (int)points[key];

		List<Booster> unlocked = new List<Booster>();
		foreach (Booster booster in awardedBoosters)
		{
			if (Level.Instance.IsBoosterUnlocked(booster, Level.Instance.SelectedLevel.codifiedIndex))
				unlocked.Add(booster);
		}
		Booster award = unlocked.Count > 0 ? unlocked[Random.Range(0, unlocked.Count)] : Booster.none;
		GameController.instance.earnedBoosters++;

		foreach (SpecialShotMessage message in specialShotMessages)
		{
			if (message.specialShot == shot)
			{
				SpecialShotMessage instance = (SpecialShotMessage)Instantiate(message, place, Quaternion.identity);
				instance.ShowMessage(this, messageConfig, award, score);
				return;
			}
		}

		GameController.instance.scoreManager.AddScore(score);
		ReplaceBall(GetBoosterCandidate(0, false, true), Cannon.GetBallType(award));
	}

	private void OnBoosterCandidateAvailable()
	{
		CancelInvoke("FillCandidates");
		Invoke("FillCandidates", 1f);
	}

	/// <summary>
	/// Every free PowerupCandidate gets a booster tile, chosen by the candidate's enabled boosters
	/// and their weights.
	/// </summary>
	private void FillCandidates()
	{
		foreach (PowerupCandidate candidate in FindObjectsOfType<PowerupCandidate>())
		{
			if (candidate.alreadyChosen || !candidate.CanBeCreated)
				continue;

			List<KeyValuePair<Booster, int>> choices = new List<KeyValuePair<Booster, int>>();
			if (candidate.doubleBall)
				choices.Add(new KeyValuePair<Booster, int>(Booster.doubleBall, candidate.doubleBallWeight));
			if (candidate.shockWaveBall)
				choices.Add(new KeyValuePair<Booster, int>(Booster.shockWaveBall, candidate.shockWaveBallWeight));
			if (candidate.growingBall)
				choices.Add(new KeyValuePair<Booster, int>(Booster.growingBall, candidate.growingBallWeight));
			if (candidate.fireBall)
				choices.Add(new KeyValuePair<Booster, int>(Booster.fireBall, candidate.fireBallWeight));
			if (candidate.scoreMultBall)
				choices.Add(new KeyValuePair<Booster, int>(Booster.scoreMultBall, candidate.scoreMultBallWeight));
			if (choices.Count == 0)
				continue;

			Transform tile = CreateBoosterTile(choices.RandomWeighted(choice => choice.Value).Key);
			if (tile == null)
				continue;

			tile.SetParent(candidate.transform.parent, true);
			tile.position = candidate.transform.position;
			BoosterObject booster = tile.GetComponent<BoosterObject>();
			candidate.instantiatedCandidate = booster;
			candidate.alreadyChosen = true;
			Messenger.Broadcast<CollisionableObject>("ObjectCreated", booster);
		}
	}
}
