using UnityEngine;

/// <summary>
/// _image is active while this sound type is off. It is set in Start and then follows
/// "SoundSettingsChanged" until destroyed.
/// </summary>
public class SoundSettings : MonoBehaviour {

	public enum SoundType {
		music,
		fx
	}

	public SoundType soundType;

	public GameObject _image;

	// Use this for initialization
	void Start () {
		if (soundType == SoundType.music)
			_image.SetActive(SoundManager.Instance.musicOff);			
		else
			_image.SetActive(SoundManager.Instance.soundFxOff);		
		Messenger.AddListener("SoundSettingsChanged", UpdateImages);
	}

	void OnDestroy() {
		Messenger.RemoveListener("SoundSettingsChanged", UpdateImages);
	}

	void UpdateImages() {
		if (soundType == SoundType.music)
			_image.SetActive(SoundManager.Instance.musicOff);			
		else
			_image.SetActive(SoundManager.Instance.soundFxOff);		
	}

	public void TurnOnOffMusic() {
		bool onlyDeactivate = false; // This var is used only in Special cases, this means, only pause the music for example
 		if (SoundManager.Instance.musicOff && onlyDeactivate)
			return;
		// The returned bool drives the image directly, the same way musicOff does in Start.
		_image.SetActive(SoundManager.Instance.TurnOnOffMusic(true));
	}

	public void TurnOnOffSoundFX() {
		bool onlyDeactivate = false; // This var is used only in Special cases, this means, only pause the sound fx for example
 		if (SoundManager.Instance.musicOff && onlyDeactivate)
			return;
		_image.SetActive(SoundManager.Instance.TurnOnOffSoundFx(true));
	}
		
}
