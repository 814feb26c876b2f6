using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cannon's ball queue. Queued balls are real Ball objects lined up along curve, the first one
/// at distance 0 (the cannon end), each next one 2.2 ball radii further. GetBall hands out the
/// first ball and the rest slide forward. Added balls spawn one every timeBetweenSpawns and count
/// as remaining while they wait.
/// </summary>
public class BallPool : MonoBehaviour
{
	public GameObject ball;
	public SplineBase curve;
	public Text remainingBallsText;
	public float timeBetweenSpawns = 0.2f;
	public float slideTime = 0.15f;

	/// <summary>
	/// Set by the cannon for its final sweep, after which the queue no longer animates.
	/// </summary>
	[NonSerialized]
	public bool shootingAllLoad;

	private List<GameObject> _balls = new List<GameObject>();
	private Dictionary<GameObject, float> _distances = new Dictionary<GameObject, float>();
	private int _pendingSpawns;
	private Coroutine _arrange;

	private float Spacing
	{
		get { return GameController.instance.cannon.drawer.ballRadius * 2.2f; }
	}

	/// <summary>
	/// Fills the queue with numBalls balls, the first ones taking the given boosters' types.
	/// </summary>
	public void Initialize(int numBalls, List<Booster> startingBoosters)
	{
		foreach (GameObject queued in _balls)
			Destroy(queued);
		_balls.Clear();
		_distances.Clear();

		for (int i = 0; i < numBalls; i++)
			Add((GameObject)Instantiate(Prefab(startingBoosters != null && i < startingBoosters.Count ? Cannon.GetBallType(startingBoosters[i]) : BallType.NORMAL)), _balls.Count);
		Refresh();
	}

	public List<GameObject> GetBalls()
	{
		return _balls;
	}

	public Ball GetFirstBall()
	{
		return _balls.Count > 0 ? _balls[0].GetComponent<Ball>() : null;
	}

	public int RemainingBalls()
	{
		return _balls.Count + _pendingSpawns;
	}

	public void AddBall(BallType type)
	{
		Add((GameObject)Instantiate(Prefab(type)), _balls.Count);
		Refresh();
	}

	private GameObject Prefab(BallType type)
	{
		return type == BallType.NORMAL ? ball : GameController.instance.specialShotsManager.tileToBooster.GetBallPrefab(type);
	}

	public void AddBalls(int balls)
	{
		StartCoroutine(SpawnBalls(balls));
	}

	private IEnumerator SpawnBalls(int balls)
	{
		_pendingSpawns += balls;
		Refresh();
		for (int i = 0; i < balls; i++)
		{
			_pendingSpawns--;
			AddBall(BallType.NORMAL);
			yield return new WaitForSeconds(timeBetweenSpawns);
		}
	}

	/// <summary>
	/// Drops balls from the end of the queue.
	/// </summary>
	public void RemoveBalls(int balls)
	{
		for (int i = 0; i < balls && _balls.Count > 0; i++)
		{
			GameObject last = _balls[_balls.Count - 1];
			_balls.RemoveAt(_balls.Count - 1);
			_distances.Remove(last);
			Destroy(last);
		}
		Refresh();
	}

	/// <summary>
	/// Hands the first ball to callback and returns true, or returns false with an empty queue.
	/// </summary>
	public bool GetBall(Action<GameObject> callback)
	{
		if (_balls.Count == 0)
			return false;

		GameObject first = _balls[0];
		_balls.RemoveAt(0);
		_distances.Remove(first);
		first.transform.SetParent(null);
		callback(first);
		Arrange(shootingAllLoad ? 0f : slideTime);
		Refresh();
		return true;
	}

	/// <summary>
	/// newBall takes oldBall's place in the queue and oldBall is destroyed.
	/// </summary>
	public void ReplaceBall(GameObject oldBall, GameObject newBall)
	{
		int index = _balls.IndexOf(oldBall);
		if (index < 0)
			return;

		float distance = _distances[oldBall];
		_balls.RemoveAt(index);
		_distances.Remove(oldBall);
		Destroy(oldBall);
		Add(newBall, index);
		_distances[newBall] = distance;
		Place(newBall, curve, distance);

		if (index == 0)
			GameController.instance.cannon.drawer.ChangeConfig(newBall.GetComponent<Ball>().type, false);
		Refresh();
	}

	/// <summary>
	/// Puts a ball (one returned by undo) into the queue at index, where it keeps its collider
	/// state until RestoreBallsCollider.
	/// </summary>
	public void RegisterBall(GameObject newBall, int index)
	{
		bool colliderEnabled = newBall.GetComponent<Ball>().Collider.enabled;
		Add(newBall, index);
		newBall.GetComponent<Ball>().Collider.enabled = colliderEnabled;
		_distances[newBall] = Vector2.Distance(newBall.transform.position, curve != null ? curve.PositionAtDistance(0f) : transform.position);
		Arrange(slideTime);
		Refresh();
	}

	public void RestoreBallsCollider()
	{
		foreach (GameObject queued in _balls)
		{
			Ball queuedBall = queued.GetComponent<Ball>();
			queuedBall.RigidBody.isKinematic = true;
			queuedBall.Collider.enabled = true;
		}
	}

	/// <summary>
	/// Moves balls from startIndex on by distance along spline in time seconds.
	/// </summary>
	public IEnumerator MoveBallsAlongCurve(List<GameObject> balls, SplineBase spline, float distance, float time, int startIndex)
	{
		List<GameObject> moving = balls.GetRange(startIndex, balls.Count - startIndex);
		float[] from = new float[moving.Count];
		for (int i = 0; i < moving.Count; i++)
			from[i] = _distances.ContainsKey(moving[i]) ? _distances[moving[i]] : 0f;

		float elapsed = 0f;
		while (true)
		{
			elapsed += Time.deltaTime;
			float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
			for (int i = 0; i < moving.Count; i++)
			{
				if (moving[i] == null)
					continue;
				_distances[moving[i]] = from[i] + distance * t;
				Place(moving[i], spline, from[i] + distance * t);
			}
			if (t >= 1f)
				break;
			yield return null;
		}
	}

	private void Add(GameObject newBall, int index)
	{
		Ball queuedBall = newBall.GetComponent<Ball>();
		queuedBall.onScene = false;
		queuedBall.RigidBody.isKinematic = true;
		queuedBall.Collider.enabled = true;
		newBall.transform.SetParent(transform);
		_balls.Insert(index, newBall);
		_distances[newBall] = index * Spacing;
		Place(newBall, curve, index * Spacing);
	}

	private void Place(GameObject queued, SplineBase spline, float distance)
	{
		queued.transform.position = spline != null ? spline.PositionAtDistance(distance) : transform.position + Vector3.right * distance;
	}

	/// <summary>
	/// Slides every ball to its slot, index times the spacing along the curve.
	/// </summary>
	private void Arrange(float time)
	{
		if (_arrange != null)
			StopCoroutine(_arrange);
		_arrange = StartCoroutine(ArrangeCoroutine(time));
	}

	private IEnumerator ArrangeCoroutine(float time)
	{
		List<GameObject> balls = new List<GameObject>(_balls);
		float[] from = new float[balls.Count];
		for (int i = 0; i < balls.Count; i++)
			from[i] = _distances[balls[i]];

		float elapsed = 0f;
		while (true)
		{
			elapsed += Time.deltaTime;
			float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
			for (int i = 0; i < balls.Count; i++)
			{
				if (balls[i] == null || !_distances.ContainsKey(balls[i]))
					continue;
				_distances[balls[i]] = Mathf.Lerp(from[i], _balls.IndexOf(balls[i]) * Spacing, t);
				Place(balls[i], curve, _distances[balls[i]]);
			}
			if (t >= 1f)
				break;
			yield return null;
		}
		_arrange = null;
	}

	private void Refresh()
	{
		if (remainingBallsText != null)
			remainingBallsText.text = RemainingBalls().ToString();
		Messenger.Broadcast("RemainingBallsUpdated");
	}
}
