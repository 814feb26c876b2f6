using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hive on the board. Each hit sends out one of its waiting bees: HoneyCombHit carries the bee,
/// the honey each of this hive's bees spreads (when positive; else the level's share) and the
/// spline the bee flies along.
/// </summary>
public class HoneyComb : CollisionableObject
{
	public GameObject beePrefab;
	public int beesNumber = 1;
	public int honeyByBees;
	public SplineBase spline;
	[HideInInspector]
	public List<GameObject> bees = new List<GameObject>();

	/// <summary>
	/// Fills the hive with beesNumber waiting bees. A hive never takes honey itself.
	/// </summary>
	public void Init()
	{
		canBeCovered = false;
		bees.Clear();
		for (int i = 0; i < beesNumber; i++)
			bees.Add(CreateBee());
	}

	public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		if (ball != null)
			Messenger.Broadcast<CollisionableObject, Ball>("ObjectHit", this, ball);

		if (bees.Count > 0)
		{
			GameObject bee = bees[0];
			bees.RemoveAt(0);
			SendBee(bee);
		}
	}

	/// <summary>
	/// Brings the bees of the list back into the hive, waiting (after an undo restored the list).
	/// </summary>
	public void ResetBees()
	{
		foreach (GameObject bee in bees)
		{
			bee.GetComponent<Bee>().StopSpreadingHoney();
			bee.transform.SetParent(transform);
			bee.transform.localPosition = Vector3.zero;
			bee.SetActive(true);
		}
	}

	/// <summary>
	/// One more bee, sent out at once.
	/// </summary>
	public void SpawnNewBee()
	{
		SendBee(CreateBee());
	}

	private GameObject CreateBee()
	{
		GameObject bee = Instantiate(beePrefab, transform.position, Quaternion.identity) as GameObject;
		bee.transform.SetParent(transform);
		return bee;
	}

	private void SendBee(GameObject bee)
	{
		Messenger.Broadcast<HoneyComb, GameObject, int, SplineBase>("HoneyCombHit", this, bee, honeyByBees, spline);
	}
}
