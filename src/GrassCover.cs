using UnityEngine;

/// <summary>
/// Grass on a piece, one state per element of stateSprites. Each hit in range drops the first
/// state, so stateSprites always holds the states left; the hit on the last state clears the
/// grass. A cleared cover stays in place, hidden, so an undo can bring it back.
/// </summary>
public class GrassCover : Cover
{
	public Sprite[] stateSprites;

	/// <summary>
	/// Shows the first state left.
	/// </summary>
	public void Init()
	{
		isActive = true;
		ShowState();
	}

	public override int GetScore(int rebounds)
	{
		return ScoreManager.DefaultScoreMethod(this, rebounds);
	}

	public override void GetHit(Ball ball, Vector2 contactPoint)
	{
		if (!isActive)
			return;

		PlayHitSound();
		Messenger.Broadcast<MonoBehaviour, Ball>("Scored", this, ball);

		if (stateSprites != null && stateSprites.Length > 1)
		{
			Sprite[] left = new Sprite[stateSprites.Length - 1];
			System.Array.Copy(stateSprites, 1, left, 0, left.Length);
			stateSprites = left;
			ShowState();
			return;
		}

		isActive = false;
		if (deathParticles != null)
			Destroy(Instantiate(deathParticles, transform.position, transform.rotation) as GameObject, 5f);
		if (transform.childCount > 0)
			transform.GetChild(0).gameObject.SetActive(false);
	}

	public override void PlayHitSound()
	{
		SoundManager.Instance.PlayBounceSound();
	}

	/// <summary>
	/// A blast clears every state at once.
	/// </summary>
	public override void Explode(Bomb bomb)
	{
		if (stateSprites != null && stateSprites.Length > 1)
			stateSprites = new Sprite[] { stateSprites[stateSprites.Length - 1] };
		GetHit(bomb.ball, transform.position);
	}

	/// <summary>
	/// The graphic is the first child, drawn by a sprite or, once bent, by a SpriteMeshRenderer.
	/// </summary>
	private void ShowState()
	{
		if (transform.childCount == 0 || stateSprites == null || stateSprites.Length == 0 || stateSprites[0] == null)
			return;

		Transform graphic = transform.GetChild(0);
		SpriteRenderer spriteRenderer = graphic.GetComponent<SpriteRenderer>();
		SpriteMeshRenderer spriteMeshRenderer = graphic.GetComponent<SpriteMeshRenderer>();
		if (spriteRenderer != null)
			spriteRenderer.sprite = stateSprites[0];
		else if (spriteMeshRenderer != null)
			spriteMeshRenderer.sprite = stateSprites[0];
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		CoverMemento memento = new CoverMemento();
		memento.isActive = isActive;
		memento.stateSprites = stateSprites;
		caretaker.AddMemento(this, memento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		CoverMemento coverMemento = memento as CoverMemento;
		isActive = coverMemento.isActive;
		stateSprites = coverMemento.stateSprites;
		if (transform.childCount > 0)
			transform.GetChild(0).gameObject.SetActive(isActive);
		ShowState();
	}
}
