/*
 * Marks a spot where a ball power-up can spawn, tracks the spawned object, and saves or restores
 * that link for undo. OnSaveToMemento fills a PowerupCandidateMemento with the two control values,
 * and RestoreFromMemento destroys a booster that did not exist when the snapshot was taken. When
 * the spawned object is destroyed, the listener registered in Start clears the link and broadcasts
 * that a slot is free. Per-type flags and weights, limited to 1..1000 in the Inspector, set which
 * power-ups this spot may offer.
 */
using UnityEngine;

public class PowerupCandidateMemento : Memento
{
	public MortalObject instantiatedCandidate;
	public bool alreadyChosen;
}

public class PowerupCandidate:Candidate
{
	[HideInInspector]
	public bool alreadyChosen;
	
	protected GameObject dummyCollider;
	
	public bool doubleBall = true;
	[Range(1, 1000)]
	public int doubleBallWeight = 1;
	
	public bool shockWaveBall = true;
	[Range(1, 1000)]
	public int shockWaveBallWeight = 1;

	public bool growingBall = true;
	[Range(1, 1000)]
	public int growingBallWeight = 1;

	public bool fireBall = true;
	[Range(1, 1000)]
	public int fireBallWeight = 1;

	public bool scoreMultBall = true;
	[Range(1, 1000)]
	public int scoreMultBallWeight = 1;
	
	public bool IsUsed
	{
		// The stored object is cast to BoosterObject; a spawned booster that is no longer active
		// counts as unused.
		get { return instantiatedCandidate != null && ((BoosterObject)instantiatedCandidate).IsActive; }
	}
	
	public bool CanBeCreated
	{
		get 
		{ 			
			bool cantDoBooster = false;
			// A zero-distance cast with the default raycast layers checks the circle's overlap only.
			// Any hit that is not this object blocks spawning.
			RaycastHit2D[] allHitsFound = Physics2D.CircleCastAll(transform.position, 0.2f, Vector2.zero, 0, Physics2D.DefaultRaycastLayers);
			
			foreach (RaycastHit2D aHit in allHitsFound)
			{
				if (aHit.transform != transform)
				{
					cantDoBooster = true;
					break;
				}
			}			
			
			// Spawning needs both a free slot and no other collider within 0.2 units of this
			// position.
			return !IsUsed && !cantDoBooster; 
		}
	}
	
	protected override void Start()
	{
		// This subscription is what lets OnObjectDestroyed free the slot.
		Messenger.AddListener<MortalObject>("ObjectDestroyed", OnObjectDestroyed);
	}

	void Reset()
	{
		// Unity calls Reset in the editor when the component is added or reset; it enables every
		// power-up with weight 1.
		doubleBall = true;
		doubleBallWeight = 1;
		shockWaveBall = true;
		shockWaveBallWeight = 1;
		growingBall = true;
		growingBallWeight = 1;
		fireBall = true;
		fireBallWeight = 1;
		scoreMultBall = true;
		scoreMultBallWeight = 1;
	}
	
	void OnObjectDestroyed(MortalObject objectDestroyed)
	{
		//Cuando se destruye un booster, se resetean los valores de las 
		//variables de control y se notifica de que hay un nuevo booster
		//por mostrar.
		if (objectDestroyed == instantiatedCandidate)
		{
			instantiatedCandidate = null;
			alreadyChosen = false;
			Messenger.Broadcast("BoosterCandidateAvailable");
		}
	}
	
	public void AddDummyCollider(GameObject newDummyCollider)
	{
		// The previous dummy is destroyed first, so at most one is kept.
		DestroyDummyCollider();
		dummyCollider = newDummyCollider;
	}
	
	public void DestroyDummyCollider()
	{
		if (dummyCollider != null)
		{
			Destroy(dummyCollider);
			dummyCollider = null;
		}
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		// An inactive candidate records nothing, so a later restore skips it.
		if(gameObject.activeSelf)
		{
			PowerupCandidateMemento memento = new PowerupCandidateMemento ();
			memento.instantiatedCandidate = instantiatedCandidate;
			memento.alreadyChosen = alreadyChosen;
			caretaker.AddMemento (this, memento);
		}
	}
	
	public override void RestoreFromMemento(Memento memento)
	{
		PowerupCandidateMemento powerupCandidateMemento = (PowerupCandidateMemento)memento;
		
		// A restore only removes objects: a booster that existed at save time but has since been
		// destroyed is not recreated.
		if (instantiatedCandidate != null && powerupCandidateMemento.instantiatedCandidate == null)
		{
			Destroy (instantiatedCandidate.gameObject);
			instantiatedCandidate = null;
		}
		
		alreadyChosen = powerupCandidateMemento.alreadyChosen;
	}
}
