using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using ElmeNex.Core;

using System;

/// <summary>
/// Persistent full-screen overlay. It owns the fade image, the default and summer transition
/// panels, and the level-load sequence: show panel, wait, load scene or bundle, then hide once
/// "LevelLoaded" arrives.
/// </summary>
public class Overlay : PersistentSingleton<Overlay>
{
	public string loadedLevel;
	public float transitionTime;
    public string tooltipPanelPrefabPath;
	public string tooltipPanelBonusPrefabPath;
	public AnimatorOverrideController summerTransitionAnimatorLight;

	private GameObject _toDestroy;
	private Image _fade;
	private string _level;
    private Coroutine downloadProgressCoroutine;
    private Coroutine fadeCoroutine;
    private TransitionTooltip defaultTooltip;
	private TransitionTooltip summerTooltip;
    private Animator _dreamEffectsAnimator;

	private Color originalFadeColor;
	float from;
	float initialTime;
	float t;
	float normalizedTime;

	public bool IsShowed { get; private set; }

	void Awake()
	{
		// Do not destroy this overlay with the scene change
		DontDestroyOnLoad(gameObject);

        // The default panel is created once and kept for the overlay's lifetime. It starts
        // inactive with alpha 0, and DestroyTooltipPanel only resets it.
        GameObject _tooltipPanel = Instantiate(Resources.Load(tooltipPanelPrefabPath), Vector3.zero, Quaternion.identity) as GameObject;
        _tooltipPanel.transform.SetParent(transform);
        _tooltipPanel.transform.localPosition = Vector3.zero;
        _tooltipPanel.SetActive(false);
        _tooltipPanel.GetComponentInChildren<CanvasGroup>().alpha = 0;
		defaultTooltip = _tooltipPanel.GetComponent<TransitionTooltip>();
		defaultTooltip.Reset();

        // The fade image must be the first child of this object.
        _fade = transform.GetChild(0).GetComponent<Image>();
        _dreamEffectsAnimator = GetComponentInChildren<Animator>();

        // Set Current Level to manage the real canvas destroyed each scene
        loadedLevel = SceneManager.GetActiveScene().name;

		// Create Listener
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
        Messenger.MarkAsPermanent("LevelLoaded");
    }

	public override void OnDestroy()
	{
        base.OnDestroy();
		// Remove Listener
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
	}

	public void Show()
	{
		if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
		fadeCoroutine = StartCoroutine(AnimateFade(0.6f));
        Messenger.Broadcast("SetPause", true);
    }

	public void Hide()
	{
		fadeCoroutine = StartCoroutine(AnimateFade(0f));
	}

	public void ShowLevel(bool additive = true, bool showEffect = true, string assetBundle = null, Action<float> progressCallback = null)
	{
		// Cancels any running fade, progress poller or earlier load before the new transition
		// starts.
		StopAllCoroutines();
		StartCoroutine(ShowTooltip(additive, showEffect, assetBundle, progressCallback));
        IsShowed = true;
	}

	public void HideLevel()
	{
        // The summer panel takes precedence whenever it exists. It stays until DestroyTooltipPanel
        // clears it.
        if(summerTooltip != null)
        {
            summerTooltip.Hide();
        }
        else
        {
            defaultTooltip.Hide();
        }
        IsShowed = false;
        Messenger.Broadcast("OverlayHidden");
    }

    public void LoadLevel(string level, GameObject toDestroy = null, bool additive = false, bool showEffect = true,
                                  Action<float> progressCallback = null)
    {
        _toDestroy = toDestroy;
        _level = level;
        loadedLevel = level;

        // Important: eventSystem needs to be destroyed as it has priority to read raycasts and messes up with overlay phantom raycasts
        if (toDestroy != null)
        {
            EventSystem eventSystem = toDestroy.GetComponentInChildren<EventSystem>();
            if (eventSystem != null)
            {
                Destroy(eventSystem.gameObject);
            }
        }

        // Some animations
        // The B is branch
        if (Level.Instance.SelectedLevel.branch > 0) // It's a B
        {
            // Branch levels play no transition sound, and only dim the flare when leaving the game
            // scene.
            if (SceneManager.GetActiveScene().name == AppConfig.GAME_SCENE)
            {
                var summerFlare = FindObjectOfType<SummerFlare>();
                if (summerFlare != null)
                    summerFlare.LightOff();
                else
                    Debug.LogWarning("Overlay: summerFlare is null");
            }
        }
        else
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.mapToLevelTransition);
        }
        ShowLevel(additive, showEffect, null, progressCallback);
    }

    public void LoadLevel(string level, string assetbundle, GameObject toDestroy = null, bool additive = false, bool showEffect = true,
                          Action<float> progressCallback = null)
    {
        _toDestroy = toDestroy;
        _level = level;
        loadedLevel = level;

        // Important: eventSystem needs to be destroyed as it has priority to read raycasts and messes up with overlay phantom raycasts
        if (toDestroy != null)
        {
            EventSystem eventSystem = toDestroy.GetComponentInChildren<EventSystem>();
            if (eventSystem != null)
                Destroy(eventSystem.gameObject);
        }
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.mapToLevelTransition);
        ShowLevel(additive, showEffect, assetbundle, progressCallback);
    }

    /// <summary>
    /// Clearing _level makes any later LoadLevel coroutine run a no-op. The old root is destroyed
    /// only after the new scene reports its camera.
    /// </summary>
    void OnLevelLoaded(Camera newCamera)
    {
        _level = null;

        if (_toDestroy != null)
        {
            Destroy(_toDestroy);
        }

		// Reorder canvas
		_fade.canvas.worldCamera = newCamera;
		
		HideLevel();
	}

    public void ShowEffects()
    {
        // If _level is still set, this also reloads it non-additively after the panel delay.
        StartCoroutine(ShowTooltip(false));
    }

    public void HideEffects()
    {
        _dreamEffectsAnimator.Play("Hide");
    }

	IEnumerator AnimateFade(float to)
	{
		if (to > 0)
		{
			IsShowed = true;
		}

        _fade.enabled = true;

		originalFadeColor = _fade.color;
		from = _fade.color.a;
		// Elapsed time is measured in real time, not scaled frame time. With transitionTime 0.5
		// and a fade from 0 to 0.6, alpha is 0.3 after 0.25 s. If transitionTime is 0 or less, the
		// loop is skipped and alpha jumps to the target.
		initialTime = Time.realtimeSinceStartup;
		t = 0;

		while (t < transitionTime)
		{
			normalizedTime = Mathf.Clamp01(t / transitionTime);
			originalFadeColor.a = Mathf.Lerp(from, to, normalizedTime);
            _fade.color = originalFadeColor;

            yield return new WaitForSeconds(0.016666666f);
			t = Time.realtimeSinceStartup - initialTime;
		}

		// Snap to the exact target, because the last step usually stops short of it.
		originalFadeColor.a = to;
        _fade.color = originalFadeColor;

		// Only a full fade-out disables the image, clears IsShowed and unpauses. A partial fade
		// leaves the game paused.
		if (to == 0) // Doing this way to avoid extra timescale change in Disable
		{
			Color toColor = _fade.color;
			toColor.a = to;
            _fade.color = toColor;
            _fade.enabled = false;

            IsShowed = false;
            Messenger.Broadcast("OverlayHidden");
            Messenger.Broadcast("SetPause", false);
        }
    }

    private IEnumerator ShowTooltip(bool additive, bool showEffect = true, string assetbundle = null, Action<float> progressCallback = null)
    {
        IsShowed = true;

        // The summer panel is used only for branch levels loaded from built-in scenes. It is
        // created once and reused.
        if (Level.Instance.SelectedLevel.branch > 0 && String.IsNullOrEmpty(assetbundle)) // SUMMER
        {
            if (summerTooltip == null)
            {
                // Instantiate normal panel for tooltip
                GameObject _summerTooltipPanel = Instantiate(Resources.Load(tooltipPanelBonusPrefabPath)) as GameObject;
                _summerTooltipPanel.transform.SetParent(transform);
                _summerTooltipPanel.transform.localPosition = Vector3.zero;

                // Reference its prefab
                summerTooltip = _summerTooltipPanel.GetComponent<TransitionTooltip>();
                if (AppConfig.Instance.Quality == QualityLevel.LOW)
                {
                    summerTooltip.animator.runtimeAnimatorController = summerTransitionAnimatorLight;
                }
            }
        }
        else if (showEffect)
        {
            defaultTooltip.gameObject.SetActive(true);
        }
        // This condition is the negation of the summer test above; keep the two in sync. The
        // summer panel gets 1.24 s and everything else gets 0.4 s.
        yield return new WaitForSeconds(Level.Instance.SelectedLevel.branch <= 0 || !String.IsNullOrEmpty(assetbundle) ? 0.4f : 1.24f);
        StartCoroutine(LoadLevel(additive, assetbundle, progressCallback));
    }

    IEnumerator LoadLevel(bool additive, string assetbundle = null, Action<float> progressCallback = null)
	{
		// A null _level means OnLevelLoaded already ran, so nothing is loaded.
		if (_level != null)
		{
            _fade.enabled = false;
            _fade.color = Color.clear;

            if (String.IsNullOrEmpty(assetbundle)) // NO ASSETBUNDLING
            {
                if (!additive)
                {
                    // Unload current level
                    AsyncOperation asyncOp = SceneManager.LoadSceneAsync("BufferScene");

                    while (!asyncOp.isDone)
                    {
                        yield return null;
                    }

                    _fade.color = Color.clear;

                    // Free Memory
                    yield return ResourcesLoader.UnloadUnusedAssets();
                }

                // Load new level
                AsyncOperation async = SceneManager.LoadSceneAsync(_level, additive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                // Without a callback this loop is skipped and the coroutine ends without waiting.
                // The last progress reported comes from before completion.
                while (progressCallback != null && !async.isDone)
                {
                    progressCallback(async.progress);
                    yield return null;
                }
            }
            else // ASSET_BUNDLING
            {
                yield return StartCoroutine(ABManager.Instance.LoadLevelAsync(assetbundle, _level, additive));
            }
        }
    }


    public void SetFadeColor(Color newFadeColor)
    {
        // Keeps the current alpha so a color change mid-fade doesn't jump opacity.
        newFadeColor.a = _fade.color.a;
        _fade.color = newFadeColor;
    }

    /// <summary>
    /// Unload Summer panel to afterwards end transition panel reseted for next one
    /// </summary>
    public void DestroyTooltipPanel()
    {
        if (summerTooltip != null)
        {
            Destroy(summerTooltip.gameObject);
            summerTooltip = null;
        }
        defaultTooltip.Reset();
    }

    public void SetProgressAssetBundleLoading(float progress)
    {
        if (summerTooltip != null)
        {
            summerTooltip.SetProgressAssetBundleLoading(progress);
        }
        else
        {
            defaultTooltip.SetProgressAssetBundleLoading(progress);
        }
    }
    public void ShowLevelNotDownloadedError(Action buttonCallback = null)
    {
        // Stops the progress poller so it cannot overwrite the error shown on the panel.
        if (downloadProgressCoroutine != null) StopCoroutine(downloadProgressCoroutine);
        if (summerTooltip != null)
        {
            summerTooltip.ShowLevelNotDownloadedError(buttonCallback);
        }
        else
        {
            defaultTooltip.ShowLevelNotDownloadedError(buttonCallback);
        }
    }

    public void ShowFatalError(bool showButton = true)
    {
        if (downloadProgressCoroutine != null) StopCoroutine(downloadProgressCoroutine);
        if (summerTooltip != null)
        {
            summerTooltip.ShowFatalError(showButton);
        }
        else
        {
            defaultTooltip.ShowFatalError(showButton);
        }
    }

    public void ShowRetryDownload(Action buttonCallback)
    {
        if (downloadProgressCoroutine != null) StopCoroutine(downloadProgressCoroutine);
        if (summerTooltip != null)
        {
            summerTooltip.ShowRetryDownload(buttonCallback);
        }
        else
        {
            defaultTooltip.ShowRetryDownload(buttonCallback);
        }
    }

    public void ShowAssetBundlesLoading()
    {
        // Also cancels any fade or level load in progress.
        StopAllCoroutines();
        IsShowed = true;
        SetProgressAssetBundleLoading(0f);
        downloadProgressCoroutine = StartCoroutine(UpdateAssetBundlesProgress());
    }

    private IEnumerator UpdateAssetBundlesProgress()
    {
        yield return null; // Because we start it one frame earlier, to have some time to spawn

        // Waits until the map controller exists before polling bundle progress every frame.
        while (MapController.instance == null)
        {
            yield return null;
        }

        while (!MapController.instance.ResourcesLoaded)
        {
            SetProgressAssetBundleLoading(ABManager.Instance.GetDownloadProgressFor(MapController.instance.MaxAssetBundleNeeded));
            yield return null;
        }
    }

    public void ShowGenericError()
    {
        // A no-op callback is passed so the message has an accept action.
        Messenger.Broadcast("ShowMessage", Localization.Instance.Get("error_alert"), new Action(() => { return; }));
    }

    public void ShowConnectionError()
    {
        Messenger.Broadcast("ShowMessage", Localization.Instance.Get("connection_error") + ". " + Localization.Instance.Get("connection_error_detail"),
            new Action(() => { return; }));
    }
    public void ShowConnectionError(Action onAcceptCallback)
    {
        Messenger.Broadcast("ShowMessage", Localization.Instance.Get("connection_error") + ". " + Localization.Instance.Get("connection_error_detail"), onAcceptCallback);
    }
}
