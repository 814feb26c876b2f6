/*
 * Base for blocks that fire can melt; subclasses supply Melt and StopMelt. Melted takes one life
 * from a mortal block that has lives to spare. Otherwise it plays a random melt sound and spawns
 * melt particles at medium quality or above. When a ball caused the melt it also spreads fire. It
 * then hits the object and its stone cover, and kills or hides it. A memento is saved only while
 * the game object is active.
 */
using UnityEngine;
using System.Collections;
using System;

public abstract class Meltable : Originator {

	public GameObject meltParticles;
	public GameObject spreadingFireParticles;
	public float maxMeltPower = 0.6f;
	public float meltTime = 0.5f;

	public bool isBurning;
	public bool isGoal;

	protected CollisionableObject _collisionableObject;

	private float origin;
	protected bool _meltedByBall;

	protected override void Start()
	{
		base.Start();
		
		this._collisionableObject = GetComponent<CollisionableObject>();
	}
	
	public abstract void Melt(int heat, bool meltedByBall = true);
	public abstract void StopMelt();

	protected virtual void Melted()
	{
		MortalObject mortalObj = _collisionableObject as MortalObject;
		if(mortalObj != null)
		{
			//if current block has more than 1 life
			if(mortalObj.GetLives - mortalObj.GetCurrentHits > 1)
			{
				this._collisionableObject.Hit(null, Vector2.zero, Vector2.zero, 0);
				StopMelt();
				return;
			}
		}

		if(SoundManager.Instance != null && SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.fireMeltsBlock[UnityEngine.Random.Range(0, SoundManager.Instance.GameSounds.fireMeltsBlock.Count)], 1f);

		if(Singleton<AppConfig>.Instance.Quality >= QualityLevel.MEDIUM)
		{
			GameObject particles = Instantiate(meltParticles);
			particles.transform.position = this.transform.position;
			
			//apply circle bender
			if(gameObject.name.StartsWith("circle_"))
				SplineUtils.BendParticles(particles, GetComponent<MeshFilter>(), 2.7f, transform.rotation);
		}

		if(_meltedByBall)
		{
			//instantiate fire
			GameObject instance = GameController.instance.GetPooledObject(spreadingFireParticles);
			if(instance == null)
				instance = Instantiate(spreadingFireParticles);

			instance.transform.position = this.transform.position;
			instance.SetActive(true);
			FlameDrop flameDrop = instance.GetComponent<FlameDrop>();
			flameDrop.toIgnore = this.gameObject;
		}

		//Destroy collisionable and free stuff if it is covered by stone
		this._collisionableObject.Hit(null, Vector2.zero, Vector2.zero, 0);
		if(_collisionableObject != null)
		{
			if(_collisionableObject.IsCovered)
			{
				_collisionableObject.cover.GetHit(null, Vector2.zero);
			}
		}
			
		// HoleCover and non-mortal objects are not killed. Their renderer's game object is
		// switched off one frame later instead.
		if(mortalObj != null && !(mortalObj is HoleCover))
		{
			mortalObj.Die(0);
		}
		else
		{
			//if current block is a hole cover or not mortal, don't die, just hide it
			StartCoroutine(WaitOneFrame(() => 
			{
				_collisionableObject.renderer.gameObject.SetActive(false);
			}));
		}

	}

	/// <summary>
	/// Runs the callback on the frame after the coroutine starts.
	/// </summary>
	IEnumerator WaitOneFrame(Action callback)
	{
		yield return null;
		callback();
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		if(gameObject.activeSelf)
		{
			Memento memento = new Memento();
			caretaker.AddMemento(this, memento);
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{}
}
