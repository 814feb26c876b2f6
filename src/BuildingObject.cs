using UnityEngine;

/// <summary>
/// Behaviour for the part of the building to be aimed, instantiates a piece when it's hit
/// </summary>
public class BuildingObject : UnbreakableObject {

	public GameObject piece;
	public int order = 1;
	public const float MIN_TIME_BETWEEN_HITS = 1;
	
	/// <summary>
	/// Static, so every building spawns its piece at the same world point.
	/// </summary>
	private static Vector3 creationPosition = new Vector3(6.7f,8,4.37f);
	private GameObject instantiatedPiece;
	/// <summary>
	/// -1 lets a hit through from time zero.
	/// </summary>
	private float lastHitTime = -1;
	
	protected override void GetHit()
	{
		// Hits within MIN_TIME_BETWEEN_HITS of the last accepted one are ignored. After a win an
		// existing piece is kept.
		if((GameMode.GameWon() && instantiatedPiece != null) || (Time.time - lastHitTime < MIN_TIME_BETWEEN_HITS))
			return;
		
		lastHitTime = Time.time;
		if(instantiatedPiece != null)
		{
			// Only one piece per building exists at a time.
			Destroy(instantiatedPiece);
		}
		instantiatedPiece = Instantiate(piece, creationPosition, Quaternion.identity) as GameObject;
	}

	public void ResetBuilding()
	{
		if(instantiatedPiece != null)
		{
			Destroy(instantiatedPiece);
		}
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy ();
		// The piece is not parented to the building, so it is removed here.
		if(instantiatedPiece != null)
		{
			Destroy(instantiatedPiece);
		}
	}
}
