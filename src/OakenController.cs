/*
 * Plays named voice clips from an inspector list on the voice audio source, building a
 * name-to-clip lookup on first use. PlaySound will not restart a clip while that same clip is
 * still within its own length. GetAudioClip returns the clip for a name, or null if there is none.
 */
using UnityEngine;
using System.Collections.Generic;

public class OakenController : MonoBehaviour 
{

    /// <summary>
    /// Names must be unique, because building the lookup uses Dictionary.Add, which throws on a
    /// repeated key.
    /// </summary>
    public List<VOEntry> characterVO;
    private Dictionary<string, AudioClip> clipsVODictionary;

    protected string lastAudioName;
    protected float lastAudioFinishTime;
    public void PlaySound(string soundName)
    {
        PlaySound(soundName, 1);
    }

    public void PlaySound(string soundName, float volume)
    {
        // Example: a 2-second clip played at Time.time 10 blocks that same name until 12. A
        // different name plays at once and takes over the guard.
        if (Time.time < lastAudioFinishTime && soundName == lastAudioName)
        {
            return;
        }
        // Built once, so changes to characterVO after the first call are never seen.
        if (clipsVODictionary == null)
        {
            clipsVODictionary = new Dictionary<string, AudioClip>();
            for (int i = 0, j = characterVO.Count; i < j; i++)
            {
                clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
            }
        }
        // Unknown names are ignored without a log.
        if (clipsVODictionary.ContainsKey(soundName))
        {
            if (clipsVODictionary.ContainsKey(soundName))
            {
                lastAudioName = soundName;
                lastAudioFinishTime = Time.time + clipsVODictionary[soundName].length;
            }
            SoundManager.Instance.PlayOneShot(clipsVODictionary[soundName], volume, 0, SoundManager.Instance.audioVO);
        }
    }

    public AudioClip GetAudioClip(string soundName)
    {
        // Same lazy build as in PlaySound, so either method may be called first.
        if (clipsVODictionary == null)
        {
            clipsVODictionary = new Dictionary<string, AudioClip>();
            for (int i = 0, j = characterVO.Count; i < j; i++)
            {
                clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
            }
        }

        if (clipsVODictionary.ContainsKey(soundName))
        {
            return clipsVODictionary[soundName];
        }
        else
        {
            return null;
        }
    }
}
