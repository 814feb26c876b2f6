/*
 * An object that gives no score when hit: it calls GetHit, then plays a random stone sound whose
 * volume steps with impact speed. It saves an empty memento only while it is active. Restoring it
 * turns the object back on, along with its renderer's object if that was off.
 */
using UnityEngine;

public class NoScoreUnbreakableObjectMemento : Memento {}

public class NoScoreUnbreakableObject : UnbreakableObject {

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0) {
        GetHit();
        // SFX
        if (SoundManager.Instance.GameSounds == null) return;
        float vol = 1;
        // Volume steps: any speed over 12 plays at 1. For example, a speed of 6 gives 0.6, 3 gives
        // 0.3, and below 0.1 is silent.
        if (incomingVelocity.magnitude > 12) {
            vol = 1;
        }
        else if (incomingVelocity.magnitude > 7) {
            vol = 0.8f;
        }
        else if (incomingVelocity.magnitude > 5) {
            vol = 0.6f;
        }
        else if (incomingVelocity.magnitude < 0.1f) {
            vol = 0;
        }
        else {
            vol = 0.3f;
        }

        SoundManager.Instance.PlayOneShot(
            SoundManager.Instance.GameSounds.stone[Random.Range(0, SoundManager.Instance.GameSounds.stone.Count)],
            vol);
    }

    protected override void OnSaveToMemento(Caretaker caretaker) {
        // An inactive object records no memento at all.
        if (gameObject != null && gameObject.activeSelf) {
            var memento = new NoScoreUnbreakableObjectMemento();
            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento) {
        gameObject.SetActive(true);
        if (_renderer != null && !_renderer.gameObject.activeSelf) {
            _renderer.gameObject.SetActive(true);
        }
    }
    
}
