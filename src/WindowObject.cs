/*
 * When hit, and no sooner than timeBetweenHits after its last accepted hit, this window covers
 * nearby objects with snow or ice. With a set chance it also spawns "ball_blue" tiles on free
 * points of a grid around itself. Init builds the grid within effectRange, marks points already
 * taken by colliders on the no-physics layer, and subscribes to messenger events, which OnDestroy
 * removes. Two dictionaries record occupancy both ways, object to points and point to objects,
 * while availableGridPositions holds the unoccupied points. Destruction, conversion and generation
 * keep these three in step. Init must run before any hit or message, since it creates them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WindowObject : UnbreakableObject
{
	/// <summary>
	/// snowIceRatio is the percentage of tilesToCover assigned to ice, and the rest go to snow.
	/// </summary>
	[Range(0,100)]
	public int snowIceRatio = 50;
	[Range(0,100)]
	public int generationProbability = 50;
	[Range(1,10)]
	public float effectRange = 3f;

	public Animator[] animators;
	[Range(0,100)]
	public float timeBetweenHits;
	public SkinnedMeshRenderer curtainRight;
	public SkinnedMeshRenderer curtainLeft;
	// Tiles to cover
	public int tilesToCover;
	// Tiles to generate
	public int tilesToGenerate;
	public GameObject appearParticles;

	public const float gridSize = 0.7f;
	float lastHitTime;
	float tileSize = 0.4f;
	int snowTilesToCover;
	int iceTilesToCover;
	List<Vector2> gridPositions;
	List<Vector2> availableGridPositions;
	Dictionary<GameObject,List<Vector2>> occupiedPositions;
	Dictionary<Vector2,List<GameObject>> positionOccupiedBy;
	float randomOfssetAmount;

	public void Init ()
	{
		// For example, tilesToCover 5 at ratio 50 gives ice Ceil(2.5) = 3 and snow 2.
		iceTilesToCover = Mathf.CeilToInt (tilesToCover * snowIceRatio / 100f);
		snowTilesToCover = tilesToCover - iceTilesToCover;
		// With gridSize 0.7 and tileSize 0.4 the jitter is 0.15 each way, which keeps a generated
		// tile inside its grid cell.
		randomOfssetAmount = (gridSize - tileSize) / 2f;

		// Set grid points
		gridPositions = new List<Vector2> ();
		// The loops walk offsets of 0, gridSize, 2·gridSize and so on up to effectRange in one
		// quadrant. They keep points inside the circle and mirror each one into the other three
		// quadrants. With effectRange 3 that gives offsets 0, 0.7, 1.4, 2.1 and 2.8 on each axis.
		for (float i = transform.position.x; i <= transform.position.x + effectRange; i += gridSize) {
			for (float j = transform.position.y; j <= transform.position.y + effectRange; j += gridSize) {
				if ((i - transform.position.x) * (i - transform.position.x) + (j - transform.position.y) * (j - transform.position.y) <= effectRange * effectRange) {
					float recentI = transform.position.x - (i - transform.position.x);
					float recentJ = transform.position.y - (j - transform.position.y);
					Vector2 position = new Vector2 (i, j);
					// A point is kept only inside GameBounds and between TilesMinY and TilesMaxY.
					// The Contains check drops the duplicates that mirroring produces on a zero
					// offset, where recentI equals i.
					if (GameController.instance.GameBounds.Contains (position) && !gridPositions.Contains (position) && position.y <= GameController.instance.TilesMaxY && position.y >= GameController.instance.TilesMinY) {
						gridPositions.Add (position);
					}
					position = new Vector2 (i, recentJ);
					if (GameController.instance.GameBounds.Contains (position) && !gridPositions.Contains (position) && position.y <= GameController.instance.TilesMaxY && position.y >= GameController.instance.TilesMinY) {
						gridPositions.Add (position);
					}
					position = new Vector2 (recentI, j);
					if (GameController.instance.GameBounds.Contains (position) && !gridPositions.Contains (position) && position.y <= GameController.instance.TilesMaxY && position.y >= GameController.instance.TilesMinY) {
						gridPositions.Add (position);
					}
					position = new Vector2 (recentI, recentJ);
					if (GameController.instance.GameBounds.Contains (position) && !gridPositions.Contains (position) && position.y <= GameController.instance.TilesMaxY && position.y >= GameController.instance.TilesMinY) {
						gridPositions.Add (position);
					}
				}
			}
		}
		// Every grid point starts as available, then occupied ones are removed below.
		availableGridPositions = new List<Vector2> (gridPositions);
		occupiedPositions = new Dictionary<GameObject, List<Vector2>> ();
		positionOccupiedBy = new Dictionary<Vector2, List<GameObject>> ();
		
		// Check possible occupations.
		List<Collider2D> noPhysicsObjects = new List<Collider2D> (Physics2D.OverlapCircleAll (transform.position, effectRange, GameController.instance.ballsNoPhysicsObjectsLayerMask));
		foreach (Collider2D col in  noPhysicsObjects) {
			// Check points
			for (int j = gridPositions.Count - 1; j >= 0; j--) {
				// The test point is the grid point moved half a cell toward the collider's centre.
				// For grid point (0,0), a collider centred at (1,0) and gridSize 0.7, the test
				// point is (0.35,0). If the collider's bounds contain it, the point counts as
				// occupied.
				if (col.bounds.Contains (((Vector2)col.transform.position - gridPositions [j]).normalized * gridSize / 2f + gridPositions [j])) {
					if (!occupiedPositions.ContainsKey (col.gameObject))
						occupiedPositions [col.gameObject] = new List<Vector2> ();
					if (!occupiedPositions [col.gameObject].Contains (gridPositions [j]))
						occupiedPositions [col.gameObject].Add (gridPositions [j]);
					if (!positionOccupiedBy.ContainsKey (gridPositions [j]))
						positionOccupiedBy [gridPositions [j]] = new List<GameObject> ();
					if (!positionOccupiedBy [gridPositions [j]].Contains (col.gameObject))
						positionOccupiedBy [gridPositions [j]].Add (col.gameObject);
					availableGridPositions.Remove (gridPositions [j]);
				}
			}		
		}
		
		// These handlers keep the occupancy maps current as objects are destroyed, converted or
		// created elsewhere.
		Messenger.AddListener<MortalObject> ("ObjectDestroyed", OnObjectDestroyed);
		Messenger.AddListener<CollisionableObject,CollisionableObject> ("ObjectConverted", ObjectConverted);
		Messenger.AddListener<CollisionableObject> ("ObjectCreated", ObjectCreated);
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		Messenger.RemoveListener<MortalObject> ("ObjectDestroyed", OnObjectDestroyed);
		Messenger.RemoveListener<CollisionableObject,CollisionableObject> ("ObjectConverted", ObjectConverted);	
		Messenger.RemoveListener<CollisionableObject> ("ObjectCreated", ObjectCreated);
	}

	/// <summary>
	/// In the editor, available points are drawn as blue spheres and occupied points as smaller red
	/// ones.
	/// </summary>
	void OnDrawGizmos ()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere (transform.position, effectRange);
		if (availableGridPositions != null)
			foreach (var position in availableGridPositions) {
				Gizmos.DrawSphere (position, .07f);
			}
		if (occupiedPositions != null) {
			Gizmos.color = Color.red;
			foreach (var positions in occupiedPositions.Values) {
				foreach (var position in positions) {
					Gizmos.DrawSphere (position, .05f);
				}
			}
		}
	}
	
	protected override void GetHit ()
	{
		// A hit sooner than timeBetweenHits after the last accepted one does nothing, not even the
		// animation or sound.
		if (Time.time - lastHitTime >= timeBetweenHits)
		{
		// Stopping running coroutines cancels any cover or generate step still waiting from the
		// previous hit.
		base.StopAllCoroutines ();
		StartCoroutine (CoverTiles ());
		// Random.Range with ints returns 1 to 100, so 0 never generates tiles and 100 always does.
		if (Random.Range (1, 101) <= generationProbability) {
			StartCoroutine (GenerateTiles ());
		}
		PlayAnimation ();
		lastHitTime = Time.time;
		}
	}

	protected virtual void PlayAnimation ()
	{
		SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.windowTile, 1f, 0f, null);
		for (int i = 0; i < animators.Length; i++) {
			animators [i].SetTrigger ("DoAnimation");
		}
	}

	// Override hide renderer
	public override void HideRenderers ()
	{
		base.HideRenderers ();
		curtainRight.enabled = false;
		curtainLeft.enabled = false;
	}
	// Override show renderer
	public override void ShowRenderers ()
	{
		base.ShowRenderers ();
		curtainRight.enabled = true;
		curtainLeft.enabled = true;
	}

	/// <summary>
	/// A point returns to available only once its last occupant is gone. A point that is shared
	/// with another object stays blocked.
	/// </summary>
	private void OnObjectDestroyed(MortalObject objectHit){
		if (occupiedPositions.ContainsKey(objectHit.gameObject)){
			foreach(var position in occupiedPositions[objectHit.gameObject]){
				if (positionOccupiedBy.ContainsKey(position)){
					positionOccupiedBy[position].Remove(objectHit.gameObject);
					if (positionOccupiedBy[position].Count > 0)
						continue;
					positionOccupiedBy.Remove(position);
				} else {
					// A point missing from positionOccupiedBy is logged and still made available
					// again.
					Debug.LogError("WTF?! This should never happen!");
				}
				if (!availableGridPositions.Contains(position))
					availableGridPositions.Add(position);
			}
			occupiedPositions.Remove(objectHit.gameObject);
		}
	}

	/// <summary>
	/// Occupancy passes from the old object to its replacement, so the points stay unavailable. The
	/// replacement takes over the same list instance.
	/// </summary>
	public void ObjectConverted(CollisionableObject oldCol, CollisionableObject newCol){
		if (oldCol == null || newCol == null)
			return;
		if (occupiedPositions.ContainsKey(oldCol.gameObject)){
			foreach(var position in occupiedPositions[oldCol.gameObject]){
				if (!positionOccupiedBy.ContainsKey(position))
					positionOccupiedBy[position] = new List<GameObject>();
				positionOccupiedBy[position].Remove(oldCol.gameObject);
				positionOccupiedBy[position].Add(newCol.gameObject);
			}
			occupiedPositions[newCol.gameObject] = occupiedPositions[oldCol.gameObject];
			occupiedPositions.Remove(oldCol.gameObject);
		}
	}

	public void ObjectCreated(CollisionableObject newCol){
	}

	protected IEnumerator CoverTiles ()
	{
		// Waits one frame and then 0.3 seconds before choosing targets.
		yield return null;
		yield return new WaitForSeconds (.3f);
	
		List<CollisionableObject> snowObjectsList = new List<CollisionableObject> ();
		List<CollisionableObject> iceObjectsList = new List<CollisionableObject> ();
		
		int length = GameController.instance.colObjects.Count;
		for (int i = 0; i < length; i++) {
			// Candidates are objects within effectRange of the window. One object can enter both
			// lists, being snow-coverable and having an ice prefab.
			if ((GameController.instance.colObjects [i].transform.position - transform.position).magnitude <= effectRange) {
				if (GameController.instance.colObjects [i].CanBeCoveredBySnow)
					snowObjectsList.Add (GameController.instance.colObjects [i]);
				if (GameElementsPrefabUtility.GetIceCoveredPrefab (GameController.instance.colObjects [i].gameObject) != null)
					iceObjectsList.Add (GameController.instance.colObjects [i]);
			}
		}

		// Candidates are picked at random and removed once picked, so none repeats. Picks that can
		// no longer be snow-covered are dropped without counting toward n.
		int n = snowTilesToCover;
		while (n > 0 && snowObjectsList.Count > 0) {
			int index = Random.Range (0, snowObjectsList.Count);
			if (snowObjectsList [index].CanBeCoveredBySnow) {
				snowObjectsList [index].Cover (CoverType.SNOW);
				// In the Fight the Freezing mode, each snow-covered object also becomes a goal.
				if (GameController.instance.gameMode is GameModeFightTheFreezing) {
					GameController.instance.goals.Add (snowObjectsList [index].gameObject);
				}
				snowObjectsList.RemoveAt (index);
				n--;
			} else {
				snowObjectsList.RemoveAt (index);
			}
		}

		n = iceTilesToCover;
		// Objects already snow-covered just above make CoverWithIce fail, and they are dropped
		// without counting toward n.
		while (n > 0 && iceObjectsList.Count > 0) {
			int index = Random.Range (0, iceObjectsList.Count);
			if (CoverWithIce (iceObjectsList [index])) {
				iceObjectsList.RemoveAt (index);
				n--;
			} else {
				iceObjectsList.RemoveAt (index);
			}
		}

		GameController.instance.gameMode.UpdateGoal ();
	}

	private bool CoverWithIce (CollisionableObject collisionable)
	{
		GameObject iceVersion = GameElementsPrefabUtility.GetIceCoveredPrefab (collisionable.gameObject);
		if (iceVersion == null || !collisionable.IsAlive || collisionable.IsCovered)
			return false;
		CollisionableObject newVersion = GameElementsPrefabUtility.InstantiateAndSubstitute (collisionable.gameObject, iceVersion).GetComponent<CollisionableObject> ();
		// ObjectConverted is broadcast before the old object is destroyed, so this window's
		// handler moves its occupancy to newVersion.
		Messenger.Broadcast<CollisionableObject,CollisionableObject> ("ObjectConverted", collisionable, newVersion);
		Instantiate (appearParticles, newVersion.transform.position, Quaternion.identity);
		Destroy (collisionable.gameObject);

		return true;
	}

	protected IEnumerator GenerateTiles ()
	{
		yield return new WaitForSeconds (.3f);
		GameObject prefab = GameElementsPrefabUtility.GetPrefab ("ball_blue");
		List<Vector2> unavailablePositions = new List<Vector2> ();
		foreach (var ball in GameController.instance.ballsAlive) {
			for (int i = availableGridPositions.Count - 1; i >= 0; i--) {
				// Points near a live ball are blocked for this round. With ball radius 0.3 the
				// cut-off distance is 0.3 + 0.35 = 0.65.
				if (Vector2.Distance (ball.transform.position, availableGridPositions [i]) < ball.radius + gridSize / 2f) {
					unavailablePositions.Add (availableGridPositions [i]);
					availableGridPositions.RemoveAt (i);
				}
			}
		}
		foreach (var droppable in GameController.instance.droppableObjects) {
			for (int i = availableGridPositions.Count - 1; i >= 0; i--) {
				// Points under droppable objects are blocked using the same half-cell test as in
				// Init.
				if (droppable.Collider.bounds.Contains (((Vector2)droppable.transform.position - availableGridPositions [i]).normalized * gridSize / 2f + availableGridPositions [i])) {
					unavailablePositions.Add (availableGridPositions [i]);
					availableGridPositions.RemoveAt (i);
				}
			}
		}

		int n = tilesToGenerate;
		while (n > 0 && availableGridPositions.Count > 0) {
			Vector2 gridPosition = availableGridPositions [Random.Range (0, availableGridPositions.Count)];
			Vector2 position = gridPosition;
			position.x += Random.Range (-randomOfssetAmount, randomOfssetAmount);
			position.y += Random.Range (-randomOfssetAmount, randomOfssetAmount);
			GameObject instantiated = Instantiate (prefab, position, Quaternion.identity) as GameObject;
			// New tiles are parented to the window's parent rather than to the window.
			instantiated.transform.SetParent (transform.parent);
			CollisionableObject collisionable = instantiated.GetComponent<CollisionableObject> ();
			collisionable.InitializeRenderers ();
			Instantiate (appearParticles, position, Quaternion.identity);
			// Recording the new tile as occupant keeps its point out of use until the tile is
			// destroyed.
			if (!occupiedPositions.ContainsKey (instantiated))
				occupiedPositions [instantiated] = new List<Vector2> ();
			if (!occupiedPositions [instantiated].Contains (gridPosition))
				occupiedPositions [instantiated].Add (gridPosition);
			if (!positionOccupiedBy.ContainsKey (gridPosition))
				positionOccupiedBy [gridPosition] = new List<GameObject> ();
			if (!positionOccupiedBy [gridPosition].Contains (instantiated))
				positionOccupiedBy [gridPosition].Add (instantiated);
			availableGridPositions.Remove (gridPosition);
			Messenger.Broadcast<CollisionableObject> ("ObjectCreated", collisionable);
			n--;
		}

		// Only the points blocked for this round are given back. Points taken by new tiles stay
		// unavailable.
		foreach(var position in unavailablePositions){
			if (!availableGridPositions.Contains(position))
				availableGridPositions.Add(position);
		}
	}
}
