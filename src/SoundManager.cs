using System;
using System.Collections;
using System.Collections.Generic;
using ElmeNex.Core;
using UnityEngine;

/// <summary>
/// Kept as one instance across scene loads. The mute flags are stored in PlayerPrefs: a nonzero
/// "MusicOff" or "SoundFxOff" means off, and a missing key means on.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public AudioClip gameMusicTheme;
    public AudioClip winMusicTheme;
    public AudioClip loseMusicTheme;
    public AudioClip loadingMusicTheme;
    public AudioClip mapMusicTheme;

    public List<AudioClip> snowgiesCelebrating;
    public AudioClip coverToMap;

    public AudioClip boosterWoosh;
    public AudioClip beesFlying;
    public AudioClip honeyCombHit;
    public List<AudioClip> beesDrops;
    public AudioClip fireworksShot;
    public List<AudioClip> fireworksExplosions;
    public AudioClip chestHighlight;
    public AudioClip guiClick;
    public AudioClip guiCancel;
    public AudioClip playClick;
    public AudioClip tutorialClick;
    public AudioClip chestTravels;
    public AudioClip chestOpens;
    public AudioClip dailyRewardCollect;
    public AudioClip mapToLevelTransition;
    public AudioClip levelToMapTransition;
    public AudioClip summerTransition;
    public AudioClip clickOnLevel;
    public AudioClip powerUpUnlocked;
    public AudioClip fillingScore;
    public AudioClip bonusScoreAppear;
    public AudioClip ribbonAppears;
    public AudioClip sidePanelSlides;
    public AudioClip haloAppear;
    public AudioClip twinkle;
    public AudioClip spinWheel;
    public AudioClip spinWheelFinished;
    public AudioClip keysFlying;
    public AudioClip openingChest;
    public AudioClip chestFlying;
    public AudioClip chestLight;
    public List<AudioClip> buttonAppears;
    public List<AudioClip> starCollectedPopover;

    private float originalMusicVolume;

    private float originalFxLoopVolume;

    public AudioSource audioFXLeftFar;
    public AudioSource audioFXLeft;
    public AudioSource audioFX;
    public AudioSource audioFXRight;
    public AudioSource audioFXRightFar;

    public AudioSource audioMusic;
    public AudioSource audioFXLooping;
    public AudioSource audioUI;
    public AudioSource audioVO;

    private int bounceIndex = 0;
    private int holeBounceIndex = 0;
    public float timeToResetBounceSound = 1.3f;
    public float timeToIncreaseBouncePitch = 0.7f;
    private DateTime lastBounceTime = DateTime.Now;
    private DateTime lastPitchIncreaseTime = DateTime.Now;

    private DateTime lastHoleBounceTime = DateTime.Now;
    private DateTime lastHolePitchIncreaseTime = DateTime.Now;

    /// <summary>
    /// These are the pan positions of the five FX sources, from far left to far right.
    /// ChoosePannedAudioSource splits at the midpoints between neighbours, so the values must stay
    /// in ascending order.
    /// </summary>
    public readonly float[] panStereoRanges = new[] { -0.5f, -0.25f, 0, 0.25f, 0.5f };

    private Dictionary<Character, Dictionary<string, AudioClip>> charactersVOAudioClips;

    public bool musicOff;
    public bool soundFxOff;

    private bool musicDeviceCheck = true, mutedByMusicDevice;

    private static SoundManager _instance = null;

    // Make sure that SoundManager only has one instance between scenes.
    // Use this when SoundManager gameObject exists when a scene starts.
    protected SoundManager() { }

    public GameSounds GameSounds { get; set; }

    public static SoundManager Instance
    {
        get
        {
            // The lazy lookup serves callers that run before this object's Awake. The object it
            // finds is also kept across scene loads.
            if (_instance == null)
            {
                _instance = FindObjectOfType<SoundManager>();

                if (_instance != null)
                    DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null) // Make sure that SoundManager only has one instance between scenes.
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != _instance)
        {
            // A scene that brings its own SoundManager loses that copy here, and the return stops
            // the copy from reading prefs or choosing music.
            Destroy(gameObject);
            return;
        }

        // If any of these three sources is missing, the component is disabled before prefs are
        // read or music is chosen.
        if (audioFX == null)
        {
            Debug.LogError(name + " - SoundManager component: audioFX is null");
            enabled = false;
            return;
        }
        else if (audioUI == null)
        {
            Debug.LogError(name + " - SoundManager component: audioUI is null");
            enabled = false;
            return;
        }
        else if (audioMusic == null)
        {
            Debug.LogError(name + " - SoundManager component: audioMusic is null");
            enabled = false;
            return;
        }

        // Any nonzero stored value counts as off. Turning a setting back on deletes its key rather
        // than writing 0.
        if (PlayerPrefs.GetInt("MusicOff") != 0)
        {
            musicOff = true;
        }

        if (PlayerPrefs.GetInt("SoundFxOff") != 0)
        {
            soundFxOff = true;
        }

        // Chooses music for the scene that is already loaded, because the LevelLoaded listener is
        // only added in Start.
        OnLevelLoaded(null);

        // Check the device music player only on iOS (and in the editor)
        if (Application.platform != RuntimePlatform.IPhonePlayer && !Application.isEditor)
        {
            // This must be settled in Awake, which runs before OnEnable subscribes to the device
            // player event.
            musicDeviceCheck = false;
        }
    }

    void Start()
    {
        GameSounds = GetComponentInChildren<GameSounds>();

        // These captured volumes are the targets that the crossfade fade-in and PlayFireLoop
        // restore.
        originalMusicVolume = audioMusic.volume;
        originalFxLoopVolume = audioFXLooping.volume;

        Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    void OnEnable()
    {
        if (musicDeviceCheck)
        {
            IPodPlayerEventsHandler.OnIPodPlayStatusChecked += OnIPodPlayStatusChecked;
        }
    }

    void OnDisable()
    {
        if (musicDeviceCheck)
        {
            IPodPlayerEventsHandler.OnIPodPlayStatusChecked -= OnIPodPlayStatusChecked;
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    private void OnLevelLoaded(Camera newCamera)
    {
        // Any other scene keeps the current track. The game scene passes wait, so the current
        // track reaches its last second before the crossfade starts.
        if (Overlay.Instance.loadedLevel == AppConfig.MAP_SCENE || Overlay.Instance.loadedLevel == AppConfig.EVENT_SCENE)
        {
            PlayMusicClip(mapMusicTheme);
        }
        else if (Overlay.Instance.loadedLevel == AppConfig.GAME_SCENE)
        {
            PlayMusicClip(gameMusicTheme, true);
        }

        ResetSnowflakePitch();
    }

    public void PauseSounds()
    {
        if (audioMusic.isPlaying)
            audioMusic.Pause();

        if (audioFXLeftFar.isPlaying)
            audioFXLeftFar.Pause();
        if (audioFXLeft.isPlaying)
            audioFXLeft.Pause();
        if (audioFX.isPlaying)
            audioFX.Pause();
        if (audioFXRight.isPlaying)
            audioFXRight.Pause();
        if (audioFXRightFar.isPlaying)
            audioFXRightFar.Pause();

        if (audioUI.isPlaying)
            audioUI.Pause();

        if (audioFXLooping.isPlaying)
            audioFXLooping.Pause();
    }

    public void ResumeSounds()
    {
        // audioVO is neither paused nor resumed by this pair.
        audioMusic.UnPause();

        audioFXLeftFar.UnPause();
        audioFXLeft.UnPause();
        audioFX.UnPause();
        audioFXRight.UnPause();
        audioFXRightFar.UnPause();

        audioUI.UnPause();
        audioFXLooping.UnPause();
    }

    /// <summary>
    /// status is stored and then toggled, so TurnMusic(true) leaves musicOff false, which means
    /// music on. Prefs are not written.
    /// </summary>
    public void TurnMusic(bool status)
    {
        musicOff = status;
        TurnOnOffMusic(false);
    }

    /// <summary>
    /// Toggles the setting and returns the new musicOff. SoundSettingsChanged is broadcast in both
    /// directions.
    /// </summary>
    public bool TurnOnOffMusic(bool savePrefs = true)
    {
        musicOff = !musicOff;
        if (musicOff)
        {
            if (savePrefs)
                PlayerPrefs.SetInt("MusicOff", 1);

            if (audioMusic.isPlaying)
                audioMusic.Stop();
        }
        else
        {
            if (savePrefs)
                PlayerPrefs.DeleteKey("MusicOff");

            // Plays whatever clip is assigned; PlayMusicClip assigns clips even while music is
            // off.
            if (!audioMusic.isPlaying)
                audioMusic.Play();
        }

        Messenger.Broadcast("SoundSettingsChanged");

        return musicOff;
    }

    public void TurnSoundFx(bool status)
    {
        soundFxOff = status;
        TurnOnOffSoundFx(false);
    }

    public bool TurnOnOffSoundFx(bool savePrefs = true)
    {
        soundFxOff = !soundFxOff;
        if (soundFxOff)
        {
            if (savePrefs)
                PlayerPrefs.SetInt("SoundFxOff", 1);

            if (audioFXLeftFar.isPlaying)
                audioFXLeftFar.Stop();
            if (audioFXLeft.isPlaying)
                audioFXLeft.Stop();
            if (audioFX.isPlaying)
                audioFX.Stop();
            if (audioFXRight.isPlaying)
                audioFXRight.Stop();
            if (audioFXRightFar.isPlaying)
                audioFXRightFar.Stop();

            if (audioUI.isPlaying)
                audioUI.Stop();

            if (audioFXLooping.isPlaying)
                audioFXLooping.Stop();
        }
        else
        {
            if (savePrefs)
                PlayerPrefs.DeleteKey("SoundFxOff");

            // Only the looping source restarts. One-shots that were stopped stay stopped.
            if (!audioFXLooping.isPlaying)
                audioFXLooping.Play();
        }

        Messenger.Broadcast("SoundSettingsChanged");

        return soundFxOff;
    }

    public void SetPitch(float pitch)
    {
        audioMusic.pitch = pitch;
    }

    /// <summary>
    /// Plays the given music clip, crossfading from the current one if music is already playing
    /// </summary>
    public void PlayMusicClip(AudioClip newClip, bool wait = false)
    {
        // When nothing is playing, the clip is swapped with no fade. The clip is set even when
        // music is off, so turning music on later plays the right track.
        if (!audioMusic.isPlaying)
        {
            // Stop audio source only after you change the clip, not before since it stops it
            audioMusic.enabled = true;
            audioMusic.clip = newClip;

            if (!musicOff)
            {
                audioMusic.Play();
            }
        }
        else if (audioMusic.clip != newClip)
        {
            // The string overloads are required here: StopCoroutine(string) only halts coroutines
            // started by name, and that form passes one argument, hence the object[] pair. A new
            // request cuts off a fade that is still running. Passing the same clip while it plays
            // keeps it playing and drops any pending fade.
            StopCoroutine("MusicCrossfade");
            object[] parameter = new object[] { newClip, wait };
            StartCoroutine("MusicCrossfade", parameter);
        }
        else
        {
            StopCoroutine("MusicCrossfade");
            audioMusic.volume = Mathf.Max(audioMusic.volume, originalMusicVolume);
        }
    }

    public void PlayFxLoopSound(AudioClip clip)
    {
        // If the same clip is already playing, it keeps running and is not restarted.
        audioFXLooping.loop = true;
        if (audioFXLooping.clip != clip)
        {
            audioFXLooping.clip = clip;
            if (!soundFxOff)
                audioFXLooping.Play();
        }
        else if (!audioFXLooping.isPlaying && !soundFxOff)
        {
            audioFXLooping.Play();
        }
    }

    public void StopFxLoopSound()
    {
        if (audioFXLooping != null)
        {
            audioFXLooping.Stop();
            audioFXLooping.clip = null;
        }
    }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1f, float panStereo = 0f, AudioSource audioSource = null)
    {
        if (soundFxOff || clip == null)
            return;

        if (audioSource == null && clip != null)
        {
            // Clip names that contain "_ui_" in any case go to audioUI. panStereo only selects a
            // source and is never applied to it.
            audioSource = clip.name.ToLower().Contains("_ui_") ? audioUI : ChoosePannedAudioSource(panStereo);
        }

        if (audioSource != null)
        {
            audioSource.PlayOneShot(clip, volumeScale);
        }
        else
        {
            Debug.LogError("AudioFX AudioSource not found!!");
        }
    }

    /// <summary>
    /// The thresholds are -0.375, -0.125, 0.125 and 0.375. For example, 0.2 lands on audioFXRight.
    /// A value exactly on a threshold goes to the left-hand source, and values outside ±0.5 land on
    /// the far sources.
    /// </summary>
    public AudioSource ChoosePannedAudioSource(float panStereo)
    {
        if (panStereo <= (panStereoRanges[0] + panStereoRanges[1]) / 2)
        {
            return audioFXLeftFar;
        }
        else if (panStereo <= (panStereoRanges[1] + panStereoRanges[2]) / 2)
        {
            return audioFXLeft;
        }
        else if (panStereo <= (panStereoRanges[2] + panStereoRanges[3]) / 2)
        {
            return audioFX;
        }
        else if (panStereo <= (panStereoRanges[3] + panStereoRanges[4]) / 2)
        {
            return audioFXRight;
        }
        else return audioFXRightFar;
    }

    #region FireBallLoop
    public void PlayFireLoop()
    {
        if (soundFxOff || GameSounds == null)
            return;

        audioFXLooping.volume = originalFxLoopVolume;

        // numberOfFireballs counts the fireballs sharing the one looping source. A negative count
        // is floored at 0 before it is incremented.
        if (numberOfFireballs < 0)
            numberOfFireballs = 0;

        numberOfFireballs++;
		if (!audioFXLooping.isPlaying || audioFXLooping.clip != GameSounds.fireBallInScreen)
        {
			audioFXLooping.clip = GameSounds.fireBallInScreen;
            if (soundFxOff)
                return;

            audioFXLooping.Play();
        }
    }

    public void StopFireLoop()
    {
        if (GameSounds == null)
            return;

        // The count only decrements while the fire clip is actually playing. Otherwise it drops to
        // 0, so it cannot drift after another loop replaces the fire clip.
        if (IsFireLoopPlaying())
            numberOfFireballs--;
        else
            numberOfFireballs = 0;

        if (numberOfFireballs <= 0)
            StopFxLoopSound();
    }

    public bool IsFireLoopPlaying()
    {
        return GameSounds != null && audioFXLooping != null && audioFXLooping.isPlaying && audioFXLooping.clip == GameSounds.fireBallInScreen;
    }

    private int numberOfFireballs = 0;
    #endregion

    #region Bounces
    public void PlayBounceSound(bool isGoal = false, float volumeScale = 1, float panStereo = 0)
    {
        if (soundFxOff || GameSounds == null)
            return;

        bool bounceResetted = false;

        double elapsedTime = (DateTime.Now - lastBounceTime).TotalSeconds;
        // With the defaults, a gap of more than 1.3 s resets the pitch once it has reached the top
        // step, and more than 2.6 s resets it from any step.
        if ((elapsedTime > timeToResetBounceSound && bounceIndex == GameSounds.normalBounces.Count - 1) || elapsedTime > 2 * timeToResetBounceSound)
        {
            ResetBouncePitch();
            bounceResetted = true;
        }

        // goalBounces shares the index bounded by normalBounces.Count, so it needs at least as
        // many clips.
        PlayOneShot(isGoal ? GameSounds.goalBounces[bounceIndex] : GameSounds.normalBounces[bounceIndex], volumeScale, panStereo);

        elapsedTime = (DateTime.Now - lastPitchIncreaseTime).TotalSeconds;
        // Steps up by at most one clip per timeToIncreaseBouncePitch seconds. A call that reset
        // the index never also steps it up.
        if (!bounceResetted && bounceIndex < GameSounds.normalBounces.Count - 1 && elapsedTime > timeToIncreaseBouncePitch)
        {
            bounceIndex++;
            lastPitchIncreaseTime = DateTime.Now;
        }

        lastBounceTime = DateTime.Now;
    }

    /// <summary>
    /// Uses the same escalation as PlayBounceSound, with holeBorders and its own timers.
    /// </summary>
    public void PlayHoleBounceSound(float volumeScale = 1, float panStereo = 0)
    {
        if (soundFxOff || GameSounds == null)
            return;

        bool bounceResetted = false;

        double elapsedTime = (DateTime.Now - lastHoleBounceTime).TotalSeconds;
        if ((elapsedTime > timeToResetBounceSound && holeBounceIndex == GameSounds.holeBorders.Count - 1) || elapsedTime > 2 * timeToResetBounceSound)
        {
            holeBounceIndex = 0;
            bounceResetted = true;
        }

        PlayOneShot(GameSounds.holeBorders[holeBounceIndex], volumeScale, panStereo);

        elapsedTime = (DateTime.Now - lastHolePitchIncreaseTime).TotalSeconds;
        if (!bounceResetted && holeBounceIndex < GameSounds.holeBorders.Count - 1 && elapsedTime > timeToIncreaseBouncePitch)
        {
            holeBounceIndex++;
            lastHolePitchIncreaseTime = DateTime.Now;
        }

        lastHoleBounceTime = DateTime.Now;
    }

    public void ResetBouncePitch()
    {
        bounceIndex = 0;
    }
    #endregion

    #region Snowflakes
    private int snowflakeIndex = 0;

    public void PlaySnowflakeSound()
    {
        if (soundFxOff || GameSounds == null)
            return;

        PlayOneShot(GameSounds.snowflakes[snowflakeIndex]);

        snowflakeIndex++;
        // Wraps back to the first clip after the last. An empty snowflakes list throws at the
        // index.
        if (snowflakeIndex == GameSounds.snowflakes.Count)
            snowflakeIndex = 0;
    }

    public void ResetSnowflakePitch()
    {
        snowflakeIndex = 0; // Reset snowflake collect sound to initial pitch
    }
    #endregion

    #region UntaggedSound
    /// <summary>
    /// Fall sounds are untagged, because their array and playback range dynamically changes
    /// </summary>
    public void PlayFallIntoWaterSound(float panStereo, bool fireball = false)
    {
        if (GameSounds == null)
            return;

        // Branches above 0 always use the bucket clips, even for fireballs. Random.Range(int, int)
        // excludes its maximum, so every index is valid, but an empty list throws.
        if (Level.Instance.SelectedLevel.branch > 0)
        {
            PlayOneShot(GameSounds.fallsIntoBucket[UnityEngine.Random.Range(0, Instance.GameSounds.fallsIntoBucket.Count)], panStereo: panStereo);
        }
        else
        {
            if (!fireball)
                PlayOneShot(GameSounds.fallsIntoWater[UnityEngine.Random.Range(0, Instance.GameSounds.fallsIntoWater.Count)], panStereo: panStereo);
            else
                PlayOneShot(GameSounds.fireballFallsIntoWater[UnityEngine.Random.Range(0, Instance.GameSounds.fireballFallsIntoWater.Count)], panStereo: panStereo);
        }
    }

    public void PlaySnowgiesBoxImpactSound()
    {
        if (GameSounds == null)
            return;

        PlayOneShot(GameSounds.snowgiesBoxImpact[UnityEngine.Random.Range(0, GameSounds.snowgiesBoxImpact.Count)]);
    }
    #endregion

    #region GUISounds
    public void PlayClickSound()
    {
        if (soundFxOff)
            return;

        PlayOneShot(guiClick);
    }

    public void PlayCancelSound()
    {
        if (soundFxOff)
            return;

        PlayOneShot(guiCancel);
    }
    #endregion

    #region VO

    public void PlayVO(Character character, AudioClip audioClip, bool oneShot = true, float volume = 1)
    {
        if (oneShot)
        {
            // audioVO is passed in, so the Sophie/other pan value never picks a source. One-shots
            // respect soundFxOff, but the clip path below plays regardless of it.
            Instance.PlayOneShot(audioClip, volume, character == Character.Sophie ? -0.3f : 0.3f, audioVO);
        }
        else
        {
            audioVO.clip = audioClip;
            audioVO.Play();
        }
    }

    public void StopVO()
    {
        if (audioVO != null)
            audioVO.Stop();
    }

    #endregion

    #region Events helpers

    void OnIPodPlayStatusChecked()
    {
        if (musicDeviceCheck)
        {
            bool ipodIsPlaying = IPodPlayerEventsHandler.Instance.IsIPodPlaying;
            if (ipodIsPlaying)
            {
                // TurnMusic(false) and TurnSoundFx(false) mean off, and neither writes prefs, so
                // the stored choices survive. mutedByMusicDevice ensures only a mute made here is
                // undone.
                mutedByMusicDevice = true;
                TurnMusic(false);
                TurnSoundFx(false);
            }
            else if (mutedByMusicDevice)
            {
                mutedByMusicDevice = false;

                TurnMusic(PlayerPrefs.GetInt("MusicOff") == 0);
                TurnSoundFx(PlayerPrefs.GetInt("SoundFxOff") == 0);
            }
        }
    }
    #endregion
    #region Music helpers

    /// <summary>
    /// The fades use unscaled time, so they keep running while Time.timeScale is 0.
    /// </summary>
    IEnumerator MusicCrossfade(object parameter)
    {
        var data = (object[])parameter;
        AudioClip newClip = (AudioClip)data[0];
        bool wait = (bool)data[1];

        if (!musicOff)
        {
            //wait until music source is finished playing
            if (wait)
            {
                // Polls every frame until the current clip is within 1 s of its end.
                while (audioMusic.time < audioMusic.clip.length - 1f)
                {
                    yield return null;
                }
            }

            while (true)
            {
                // Each frame removes a share of unscaledDeltaTime*5. At 60 fps that is about 8 %,
                // so a volume of 1 falls below 0.05 in about 35 frames, roughly 0.6 s.
                audioMusic.volume = Mathf.Lerp(audioMusic.volume, 0, Time.unscaledDeltaTime * 5f);
                if (audioMusic.volume < 0.05f)
                {
                    break;
                }

                yield return null;
            }
        }
        // The clip is assigned even when music is off, so a later TurnOnOffMusic plays the new
        // track.
        audioMusic.clip = newClip;

        if (!musicOff)
        {
            audioMusic.Play();

            while (true)
            {
                // Snaps to the exact target once within 0.05, because the lerp alone only
                // approaches it.
                audioMusic.volume = Mathf.Lerp(audioMusic.volume, originalMusicVolume, Time.unscaledDeltaTime * 5f);
                if (audioMusic.volume > originalMusicVolume - 0.05f)
                {
                    audioMusic.volume = originalMusicVolume;
                    break;
                }

                yield return null;
            }
        }
        else
        {
            audioMusic.volume = originalMusicVolume;
        }
    }
    #endregion

}
