using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

/// <summary>
/// Each element of stateSprites is one life, selected by _hits. myColliders is indexed the same
/// way.
/// </summary>
public class MultiStateMortalObject : MortalObject
{
	public GameObject hitParticles;
	public Sprite[] stateSprites;
	public Collider2D[] myColliders;

	protected override void Awake()
	{
		base.Awake();
		SetSprite();
	}

	public override int GetLives
	{
		get
		{
			return stateSprites != null ? stateSprites.Length : 0;
		}
	}

	protected override void GetHit()
	{
		// The honey cover absorbs the hit, so the sprite and collider stay unchanged.
		if (IsCovered && cover is HoneyCover)
		{
			// A hit power of zero or less still counts as one hit.
			if (_lastHitPower <= 0)
			{
				_hits--;
			}
			else
			{
				_hits -= _lastHitPower;
			}
			((HoneyCover)cover).GetHit(null, Vector2.zero);
		}
		else
		{
			SetSprite();
			SetColliderBasedOnHits();
			PlayHitParticles();
		}
	}

	protected virtual void SetSprite()
	{
		if (_spriteRenderer != null)
		{
			_spriteRenderer.sprite = stateSprites[_hits];
		}
		else if (_spriteMeshRenderer != null)
		{
			_spriteMeshRenderer.sprite = stateSprites[_hits];
		}
	}

	protected virtual void SetColliderBasedOnHits()
	{
		if (myColliders != null)
		{
			for (int i = 0; i < myColliders.Length; i++)
			{
				// Only the collider at index _hits is enabled. If _hits is past the array, every
				// collider is disabled.
				myColliders[i].enabled = i == _hits;
			}
		}
	}

	protected virtual void PlayHitParticles()
	{
		if (hitParticles != null)
		{
			hitParticles.GetComponent<ParticleSystem>().Play();
		}
	}

	public override int GetScore(int rebounds)
	{
		Dictionary<string, float> dictionary = ScoreManager.GetDictionaryFromCategory(Category);
		int basePoints = 0;
		// The 9999 default keeps firstIncrement in use when the category has no firstCombo.
		int firstCombo = 9999;
		float firstIncrement = 1;
		float secondIncrement = 1;
		float tempValue;

		if (dictionary.TryGetValue("basePoints", out tempValue))
		{
			basePoints = (int)tempValue;
		}
		if (dictionary.TryGetValue("firstCombo", out tempValue))
		{
			firstCombo = (int)tempValue;
		}
		if (dictionary.TryGetValue("firstIncrement", out tempValue))
		{
			firstIncrement = tempValue;
		}
		if (dictionary.TryGetValue("secondIncrement", out tempValue))
		{
			secondIncrement = tempValue;
		}

		float score;
		// With base 10, firstCombo 3, increments 2 and 5: 3 rebounds give 16 and 4 rebounds give
		// 30. The second increment multiplies all rebounds.
		if (rebounds <= firstCombo)
		{
			score = basePoints + firstIncrement * (rebounds);
		}
		else
		{
			score = basePoints + (secondIncrement * (rebounds));
		}

		// The cast truncates fractional points.
		return (int)score;
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		// Dead objects save no memento.
		if (IsAlive)
		{
			MortalObjectMemento newMemento = new MortalObjectMemento();
			newMemento.illuminated = _illuminated;
			newMemento.hits = _hits;
			newMemento.hitSent = _hitSent;
			newMemento.deathInvoked = _deathInvoked;
			newMemento.isCovered = IsCovered;

			caretaker.AddMemento(this, newMemento);
		}
	}

	public override void RestoreFromMemento(Memento memento)
	{
		StopDying();

		MortalObjectMemento restoredMemento = memento as MortalObjectMemento;

		_illuminated = restoredMemento.illuminated;
		_hits = restoredMemento.hits;
		_hitSent = restoredMemento.hitSent;

		if (_spriteRenderer != null)
		{
			if (_illuminated)
			{
				_spriteRenderer.sprite = illuminated;
			}
			else
			{
				// Clamps _hits below hitsResistance before it indexes stateSprites.
				if (_hits >= hitsResistance)
				{
					_hits = hitsResistance - 1;
				}
				_spriteRenderer.sprite = stateSprites[_hits];
			}
		}
		else if (_spriteMeshRenderer != null)
		{
			if (_illuminated)
			{
				_spriteMeshRenderer.sprite = illuminated;
			}
			else
			{
				_spriteMeshRenderer.sprite = stateSprites[_hits];
			}
		}

		SetColliderBasedOnHits();

		_deathInvoked = restoredMemento.deathInvoked;

		// This only removes a cover that was added after the save.
		if (!restoredMemento.isCovered && IsCovered)
		{
			DeleteCover();
		}

		gameObject.SetActive(true);
		if (_renderer != null && !_renderer.gameObject.activeSelf)
		{
			_renderer.gameObject.SetActive(true);
		}
	}
}
