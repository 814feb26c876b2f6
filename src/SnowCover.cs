using UnityEngine;

/// <summary>
/// Layer of snow on a piece: the first hit in range clears it and sends SnowCoverDestroyed with
/// the covered piece. A cleared cover stays in place, hidden, so an undo can bring it back.
/// </summary>
public class SnowCover : Cover
{
	public override int GetScore(int rebounds)
	{
		return ScoreManager.DefaultScoreMethod(this, rebounds);
	}

	public override void GetHit(Ball ball, Vector2 contactPoint)
	{
		if (!isActive)
			return;

		isActive = false;
		PlayHitSound();
		Messenger.Broadcast<MonoBehaviour, Ball>("Scored", this, ball);

		if (deathParticles != null)
			Destroy(Instantiate(deathParticles, transform.position, transform.rotation) as GameObject, 5f);
		if (transform.childCount > 0)
			transform.GetChild(0).gameObject.SetActive(false);

		Messenger.Broadcast<GameObject, Ball>("SnowCoverDestroyed", collisionableObject.gameObject, ball);
	}

	public override void PlayHitSound()
	{
		if (SoundManager.Instance.GameSounds != null && SoundManager.Instance.GameSounds.snowCovers.Count > 0)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.snowCovers[Random.Range(0, SoundManager.Instance.GameSounds.snowCovers.Count)]);
	}

	public override void Explode(Bomb bomb)
	{
		GetHit(bomb.ball, transform.position);
	}

	protected override void OnSaveToMemento(Caretaker caretaker)
	{
		CoverMemento memento = new CoverMemento();
		memento.isActive = isActive;
		caretaker.AddMemento(this, memento);
	}

	public override void RestoreFromMemento(Memento memento)
	{
		isActive = (memento as CoverMemento).isActive;
		if (transform.childCount > 0)
			transform.GetChild(0).gameObject.SetActive(isActive);
	}
}
