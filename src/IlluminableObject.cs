/*
 * Base for objects that switch between an unlit and a lit look and that a Bomb can make explode.
 * One flag guards Illuminate and Unilluminate, so repeat calls do nothing. Each call uses the
 * sprite renderer if there is one, else the sprite mesh renderer. Memento save and restore do
 * nothing here.
 */
using UnityEngine;

public abstract class IlluminableObject : CollisionableObject, IExplodeObject {
	public Sprite unilluminated;
	public Sprite illuminated;

	protected bool _illuminated;
	[System.NonSerialized] public bool illuminatedByBomb;

	public override void InitializeRenderers()
	{
		base.InitializeRenderers();

		// With no unlit sprite set, the renderer's current sprite is taken as the unlit one, so
		// Unilluminate has something to restore.
		if(unilluminated == null && _spriteRenderer != null)
			unilluminated = _spriteRenderer.sprite;
		
		else if(unilluminated == null && _spriteMeshRenderer != null)
			unilluminated = _spriteMeshRenderer.sprite;
	}

    public virtual void Illuminate()
    {
        if (this._illuminated)
            return;
		
		// With no lit sprite, the sprite renderer is shown at alpha 0.7 instead, and Unilluminate
		// puts alpha back to 1.
		if(_spriteRenderer != null)
		{
			if(illuminated != null)
				_spriteRenderer.sprite = illuminated;
			else
				_spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, 0.7f);
		}
		else if(illuminated != null && _spriteMeshRenderer != null)
		{
			_spriteMeshRenderer.sprite = illuminated;
		}
			
		this._illuminated = true;
	}

	public virtual void Unilluminate()
	{
		if(!this._illuminated)
			return;
		
		if(_spriteRenderer != null)
		{
			if(unilluminated != null)
				_spriteRenderer.sprite = unilluminated;
			else
				_spriteRenderer.color = new Color(_spriteRenderer.color.r, _spriteRenderer.color.g, _spriteRenderer.color.b, 1f);
		}
		else if(_spriteMeshRenderer != null)
		{
			_spriteMeshRenderer.sprite = unilluminated;
		}

		this._illuminated = false;
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{}

	public override void RestoreFromMemento(Memento memento)
	{}

	public abstract void Explode(Bomb bomb);
}
