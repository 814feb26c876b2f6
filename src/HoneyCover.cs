using UnityEngine;

/// <summary>
/// Honey spread on a piece by a bee: the first hit collects it (HoneyCollected with the covered
/// piece). A collected cover stays in place, hidden, so an undo can bring it back.
/// </summary>
public class HoneyCover : Cover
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

		Messenger.Broadcast<GameObject, Ball>("HoneyCollected", collisionableObject.gameObject, ball);
	}

	public override void PlayHitSound()
	{
		if (SoundManager.Instance.beesDrops != null && SoundManager.Instance.beesDrops.Count > 0)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.beesDrops[Random.Range(0, SoundManager.Instance.beesDrops.Count)]);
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
