using UnityEngine;
using UnityEngine.UI;

public class SuperAimPowerUpButton : PowerUpButton {
	protected override void Start() {
		base.Start();

		Messenger.AddListener<GameObject>("BallShot", OnBallShot);
		Messenger.AddListener<string>("TravelParticleArrived", OnTravelParticleArrived);
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	protected override void OnDestroy() {
		base.OnDestroy();

		Messenger.RemoveListener<GameObject>("BallShot", OnBallShot);
		Messenger.RemoveListener<string>("TravelParticleArrived", OnTravelParticleArrived);
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	/// <summary>
	/// Counts the power-up as used only if this button was active when the shot fired, then shrinks
	/// the button back.
	/// </summary>
	void OnBallShot(GameObject ball) {
		if(active) {
			OnPowerUpUsed(powerUpType);
			ScaleDown();
		}
	}

	void OnTravelParticleArrived(string particleInfo) {
		// Only a "Magic" particle arriving while active hands cannon focus back, confirms the
		// selection and frees the single-active-button slot.
		if(particleInfo == "Magic" && active) {
			Messenger.Broadcast<bool>("CannonLoseFocus", false);
			Messenger.Broadcast<PowerUpType>("PowerUpSelected", powerUpType);
			PowerUpButton.oneButtonActiveAtThisTime = false;
		}
	}

	protected override void PowerUpSelected() {
		base.PowerUpSelected();

		if(IsAvailable) {
			ScaleUp();
			Messenger.Broadcast("SuperAimSelected");
			// Elsa casts the magic that reaches the cannon when her power-up animation ends.
			StartCoroutine(GameController.instance.elsaController.DoPowerUp("SuperAim", () => Messenger.Broadcast("TravelParticleArrived", "Magic")));

			if(SoundManager.Instance.GameSounds != null) {
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.superAimPowerUp, 1f);
			}
		}
	}

	void OnLevelLoaded(Camera mainCamera) {
		Refresh();
	}
}
