/*
 * Turns gameplay messages into special-shot awards by keeping one BallRecord of progress per ball.
 * Start subscribes to the ball and game messages and OnDestroy removes the same listeners. Each
 * hit updates the ball's record, and Score checks the once-per-ball and game-won rules before
 * counting the shot and passing it with a position to tileToBooster.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Watches each ball's hits for special shots, each scored at most once per ball and never after
/// the win: a long shot (first hit on a goal at least longShotDistance from where the ball was
/// shot), a color dash (colorDashGoals goals within colorDashTime), a super slide (superSlidePieces
/// pieces of one curve in a row) and a rimshot master (a hole entered straight off its rim).
/// hitsScoreMultiplier and timeColossalBall are the booster settings the tips show.
/// </summary>
public class SpecialShots : MonoBehaviour
{
	public TileToBooster tileToBooster;
	public int hitsScoreMultiplier = 20;
	public float timeColossalBall = 12f;

	public float longShotDistance = 8f;
	public int colorDashGoals = 3;
	public float colorDashTime = 1.5f;
	public int superSlidePieces = 5;

	[HideInInspector]
	public int specialShots;

	private class BallRecord
	{
		public Vector3? origin;
		public int hits;
		public List<float> goalTimes = new List<float>();
		public Spline slideCurve;
		public int slidePieces;
		public CollisionableObject lastHit;
		public List<SpecialShot> scored = new List<SpecialShot>();
	}

	/// <summary>
	/// Records are made on a ball's first message, moved to the new ball on conversion and dropped
	/// when the ball dies.
	/// </summary>
	private Dictionary<Ball, BallRecord> _records = new Dictionary<Ball, BallRecord>();
	private bool _gameWon;

	void Start()
	{
		Messenger.AddListener<GameObject>("BallShot", OnBallShot);
		Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
		Messenger.AddListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
		Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
		Messenger.AddListener("GameWon", OnGameWon);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<GameObject>("BallShot", OnBallShot);
		Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
		Messenger.RemoveListener<Hole, Ball>("BallInTheHole", OnBallInTheHole);
		Messenger.RemoveListener<Ball, Ball>("BallConverted", OnBallConverted);
		Messenger.RemoveListener<Ball, bool>("BallDied", OnBallDied);
		Messenger.RemoveListener("GameWon", OnGameWon);
	}

	/// <summary>
	/// Made lazily, so a ball hit before any BallShot has no origin and cannot score a long shot.
	/// </summary>
	private BallRecord Record(Ball ball)
	{
		BallRecord record;
		if (!_records.TryGetValue(ball, out record))
		{
			record = new BallRecord();
			_records[ball] = record;
		}
		return record;
	}

	private void OnBallShot(GameObject ballObject)
	{
		Record(ballObject.GetComponent<Ball>()).origin = ballObject.transform.position;
	}

	private void OnObjectHit(CollisionableObject objectHit, Ball ball)
	{
		if (ball == null || objectHit == null)
			return;

		BallRecord record = Record(ball);
		record.hits++;
		record.lastHit = objectHit;

		// Only the ball's first hit counts, and the distance ignores z: origin (0,0) to a goal at
		// (6,6) is about 8.49, which passes the default 8.
		if (record.hits == 1 && objectHit.isGoal && record.origin.HasValue && Vector2.Distance(record.origin.Value, objectHit.transform.position) >= longShotDistance)
			Score(record, SpecialShot.longShot, objectHit.transform.position);

		if (objectHit.isGoal)
		{
			// A sliding window of goal hits: with 1.5 s, hits at 0, 1.0 and 1.4 give three and
			// score, but at 2.0 the hit at 0 drops out.
			record.goalTimes.Add(Time.time);
			record.goalTimes.RemoveAll(time => Time.time - time > colorDashTime);
			if (record.goalTimes.Count >= colorDashGoals)
				Score(record, SpecialShot.colorDash, objectHit.transform.position);
		}

		// Any hit off the current curve restarts the run at 1, so five pieces of one curve must be
		// hit back to back.
		if (objectHit.Curve != null && objectHit.Curve == record.slideCurve)
		{
			record.slidePieces++;
			if (record.slidePieces >= superSlidePieces)
				Score(record, SpecialShot.superSlide, objectHit.transform.position);
		}
		else
		{
			record.slideCurve = objectHit.Curve;
			record.slidePieces = 1;
		}
	}

	private void OnBallInTheHole(Hole hole, Ball ball)
	{
		BallRecord record;
		// lastHit is the last object the ball hit before entering the hole.
		if (_records.TryGetValue(ball, out record) && record.lastHit is HoleLimitObject)
			Score(record, SpecialShot.rimshotMaster, hole.transform.position);
	}

	private void OnBallConverted(Ball oldBall, Ball newBall)
	{
		BallRecord record;
		// The record moves over, so progress and already-scored shots carry on to the new ball.
		if (oldBall != null && _records.TryGetValue(oldBall, out record))
		{
			_records.Remove(oldBall);
			_records[newBall] = record;
		}
	}

	private void OnBallDied(Ball ball, bool normalDeath)
	{
		_records.Remove(ball);
	}

	private void OnGameWon()
	{
		_gameWon = true;
	}

	private void Score(BallRecord record, SpecialShot shot, Vector3 place)
	{
		// _gameWon is only ever set true, so no shot scores after the win.
		if (_gameWon || record.scored.Contains(shot))
			return;

		record.scored.Add(shot);
		// Total across all balls.
		specialShots++;
		tileToBooster.AwardSpecialShot(place, shot);
	}
}
