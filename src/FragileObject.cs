/*
 * Breaks into pieces when touched by a ball, a hole or a push, and supports save and restore. Its
 * memento adds the hits count to position and z rotation. After the game is won, collisions only
 * make it vanish on reaching a hole, and pushes no longer break it.
 */
using UnityEngine;

public class FragileObjectMemento : PhysicsObjectMemento
{
	public int hits;
}

public class FragileObject : PhysicsObject 
{
	public GameObject[] breakPieces;

	public int hits = 1;

	protected override void OnCollisionEnter2D (Collision2D collision) 
	{
		// Once the game is won, the base collision handling is skipped; touching a hole
		// deactivates it, and anything else is ignored.
		if (GameMode.GameWon())
		{
			if (collision.gameObject.CompareTag("Hole"))
			{
				gameObject.SetActive(false);
				return;
			}
			else
			{
				return; 
			}
		}

		base.OnCollisionEnter2D (collision);	
		
		if(collision.gameObject.CompareTag("Hole") || collision.gameObject.GetComponent<Ball>() != null)
		{
			// Breaks on touching a hole or any object with a Ball component.
			Die();
		}
	}

	public override void Push(Vector2 forceToApply, Vector2 contactPoint)
	{
		base.Push(forceToApply, contactPoint);

		if(!GameMode.GameWon())
		{
			Die();
		}
	}

	// Whenever the Snowflake breaks into pieces
   	protected override void Die()
   	{
		base.Die();
    	Messenger.Broadcast("FragileObjectBroken");
		// Each piece spawns at this object's position under the same parent. It gets an impulse
		// outward along the line from here to its collider centre, scaled by 10.
		for (int i = 0; i < breakPieces.Length; i++)
		{
			GameObject piece = (GameObject)Instantiate(breakPieces[i]);
			piece.transform.position = transform.position;
			piece.transform.parent = transform.parent;

			Vector2 direction = (piece.GetComponentInChildren<PolygonCollider2D>().bounds.center - transform.position) * 10;
			piece.GetComponentInChildren<Rigidbody2D>().AddForce(direction, ForceMode2D.Impulse);
		}
	}
	
	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		// Inactive objects record no memento.
		if(gameObject.activeSelf)
		{
			FragileObjectMemento nMemento = new FragileObjectMemento();

			nMemento.position = transform.position;
			nMemento.rotation = transform.rotation.eulerAngles.z;
			nMemento.hits = hits;

			caretaker.AddMemento(this, nMemento);
		}
	}
	
	public override void RestoreFromMemento(Memento memento)
	{
		FragileObjectMemento nMemento = memento as FragileObjectMemento;

        transform.position = nMemento.position;
        // Rotation is stored as the z angle only, then rebuilt around the forward axis.
        transform.rotation = Quaternion.AngleAxis(nMemento.rotation, Vector3.forward);
		hits = nMemento.hits;

		// Restoring also reactivates objects that were broken or deactivated.
		gameObject.SetActive(true);
	}
}
