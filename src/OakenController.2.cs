/*
 * Plays named voice clips through SoundManager, building a name-to-clip lookup from characterVO on
 * first use and ignoring a repeat of a name still playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class OakenController : MonoBehaviour {
	public List<VOEntry> characterVO;

	private Dictionary<string, AudioClip> clipsVODictionary;

	protected string lastAudioName;
	protected float lastAudioFinishTime;


    public void PlaySound(string soundName)
    {
		PlaySound(soundName, 1f);
    }

	public void PlaySound(string soundName, float volume)
	{
		// A different name plays even while the last clip is still running.
		if (Time.time < lastAudioFinishTime && soundName == lastAudioName)
			return;

		if (clipsVODictionary == null)
		{
			clipsVODictionary = new Dictionary<string, AudioClip>();
			// Add throws if two entries share a name.
			for (int i = 0, iMax = characterVO.Count; i < iMax; i++)
				clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
		}
		if (clipsVODictionary.ContainsKey(soundName))
		{
			lastAudioName = soundName;
			// A 2.5 s clip started at time 10 blocks the same name until 12.5.
			lastAudioFinishTime = Time.time + clipsVODictionary[soundName].length;
			SoundManager.Instance.PlayOneShot(clipsVODictionary[soundName], volume, 0f, SoundManager.Instance.audioVO);		
		}
	}

	public AudioClip GetAudioClip(string soundName)
	{
		if (clipsVODictionary == null)
		{
			clipsVODictionary = new Dictionary<string, AudioClip>();
			for (int i = 0, iMax = characterVO.Count; i < iMax; i++)
				clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
		}
		if (clipsVODictionary.ContainsKey(soundName))
		{
			return clipsVODictionary[soundName];
		}
		return null;
	}
}
