using UnityEngine;

/// <summary>
/// Object that is never destroyed by hits; it has no state to save or restore.
/// </summary>
public class UnbreakableObject : CollisionableObject
{
	//Method called when the object is hit by a ball
	public override void Hit (Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
	{
		//Throw a messege with the type of this object
		if (ball != null)
			Messenger.Broadcast<CollisionableObject,Ball> ("ObjectHit", this, ball);
		//Make the hit action
		GetHit ();
	}        
	//This method will be recoded by all object types to make his own hit action
	protected virtual void GetHit ()
	{
		
	}

	#region Object Memento
	// Saves all the attributes of this object
	protected override void OnSaveToMemento (Caretaker caretaker)
	{
		// Unbreakable object. No memento to store.
	}
	
	public override void RestoreFromMemento (Memento memento)
	{
		// Unbreakable object. No memento to store.
	}
	#endregion
}
