/*
 * Runs the costume picker. The first Init downloads each costume's asset bundle in turn and builds
 * its UI prefab under costumesParent, then restores the last viewed costume from PlayerPrefs.
 * Previous, next and select change costumeViewedByUserIndex and call RefreshUI, which updates the
 * arrow and select buttons. The costume swap itself happens immediately or halfway through an
 * alpha animation. The refreshing flag blocks further input until that swap and animation finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CostumesUIManager : MonoBehaviour {
    public GameObject costumesGO;
    public GameObject loadingCostumes;
    public GameObject previousCostumeButton;
    public GameObject nextCostumeButton;
    public GameObject selectButton;
    public GameObject tickSelection;

    public Transform costumesParent;

    public CanvasGroup canvasGroup;
    public AnimationCurve alphaCurve;
    public float alphaAnimDuration;

    /// <summary>
    /// Built from costumesParent's children in order. Index i matches availableCostumes[i] only
    /// while that parent holds exactly the instantiated costumes, in the order they were loaded.
    /// </summary>
    private GameObject[] costumes;

    private List<string> availableCostumes;
    private List<string> selectedCostumes;
    private string lastSelectedCostume;

    private int costumeViewedByUserIndex = 0;

    /// <summary>
    /// Starts true, so the first refresh shows the costume without a fade.
    /// </summary>
    private bool notAnimateAlpha = true;

    /// <summary>
    /// Set by each input handler and cleared when RefreshUI or AnimateAlpha completes; while true,
    /// Previous, Next and Select do nothing.
    /// </summary>
    private bool refreshing;
    public bool initialized;

    void Awake() {
        costumesGO.SetActive(false);
    }

    public void Init() {
        // Only the first call loads; later calls just show the already built picker.
        if (!initialized) StartCoroutine(Initialize());
        else costumesGO.SetActive(true);
    }
    
    private IEnumerator Initialize() {
        loadingCostumes.SetActive(true);
        availableCostumes = CostumesManager.GetCostumesToDownload();
        yield return StartCoroutine(LoadCostumes());
        costumes = new GameObject[costumesParent.childCount];
        for (int i = 0; i < costumesParent.childCount; i++) {
            costumes[i] = costumesParent.GetChild(i).gameObject;
        }
        selectedCostumes = CostumesManager.GetSelectedCostumes();
        lastSelectedCostume = PlayerPrefs.GetString("LastSelectedCostume", string.Empty);
        // If the saved name is missing or no longer in the list, the view stays at index 0.
        if (!string.IsNullOrEmpty(lastSelectedCostume)) {
            for (int i = 0; i < availableCostumes.Count; i++) {
                if (string.Compare(availableCostumes[i], lastSelectedCostume) == 0) {
                    costumeViewedByUserIndex = i;
                    break;
                }
            }
        }
        RefreshUI();

        loadingCostumes.SetActive(false);
        costumesGO.SetActive(true);
        initialized = true;
    }

    private IEnumerator LoadCostumes() {
        foreach (string costume in availableCostumes) {
            AssetBundleInfo assetBundle = ABManager.Instance.GetAssetBundleInfo(costume);
            ABManager.Instance.AddAssetBundle(assetBundle, false);
            // Bundles are loaded one after another: each one must finish downloading before its
            // "<name>_ui" prefab is loaded.
            while (!assetBundle.downloaded) {
                yield return null;
            }
            yield return ABManager.Instance.LoadAssetAsync<GameObject>(costume, costume + "_ui", delegate(GameObject costume_ui) {
                GameObject costumeGO = (GameObject)GameObject.Instantiate(costume_ui);
                RectTransform rectT = costumeGO.GetComponent<RectTransform>();
                rectT.SetParent(costumesParent);
                // Zero offsets with anchors at 0 and 1 stretch each costume to fill costumesParent
                // exactly.
                rectT.anchorMin = Vector2.zero;
                rectT.anchorMax = Vector2.one;
                rectT.offsetMin = Vector2.zero;
                rectT.offsetMax = Vector2.zero;
                rectT.localPosition = Vector3.zero;
                rectT.localRotation = Quaternion.identity;
                rectT.localScale = Vector3.one;
            });
        }
    }

    private void RefreshUI() {
        // The index is clamped here, so Previous and Next can step past either end and are
        // corrected. For example, index 3 in a list of 3 becomes 2.
        if (costumeViewedByUserIndex < 0) costumeViewedByUserIndex = 0;
        else if (costumeViewedByUserIndex >= availableCostumes.Count) costumeViewedByUserIndex = availableCostumes.Count - 1;

        // The arrow at an end is hidden, and both arrows are hidden when there is at most one
        // costume.
        if (availableCostumes.Count > 1) {
            if (costumeViewedByUserIndex == 0) {
                previousCostumeButton.SetActive(false);
                nextCostumeButton.SetActive(true);
            } else if (costumeViewedByUserIndex == availableCostumes.Count - 1) {
                previousCostumeButton.SetActive(true);
                nextCostumeButton.SetActive(false);
            } else {
                previousCostumeButton.SetActive(true);
                nextCostumeButton.SetActive(true);
            }
        } else {
            previousCostumeButton.SetActive(false);
            nextCostumeButton.SetActive(false);
        }

        // The select button is hidden for a costume that is already selected; ActivateCostume
        // reads that state to show the tick.
        if (availableCostumes.Count == 0 || selectedCostumes.Contains(availableCostumes[costumeViewedByUserIndex])) {
            selectButton.SetActive(false);
        } else {
            selectButton.SetActive(true);
        }

        if (notAnimateAlpha) {
            ActivateCostume();

            refreshing = false;
            notAnimateAlpha = false;
        } else {
            StartCoroutine(AnimateAlpha());
        }
    }

    private IEnumerator AnimateAlpha() {
        float accum = 0f;
        float alphaAnimDurationPercent = 1f / alphaAnimDuration;
        float temp = 0f;
        bool activateCostume = false;
        while (accum < alphaAnimDuration) {
            accum += Time.deltaTime;
            temp = accum * alphaAnimDurationPercent;
            canvasGroup.alpha = alphaCurve.Evaluate(temp);

            // The visible costume is switched once, as soon as progress passes the halfway point
            // of the alpha curve.
            if (!activateCostume && temp > 0.5f) {
                ActivateCostume();
                activateCostume = true;
            }

            yield return null;
        }
        // Alpha ends at 1 whatever the curve's last value is, and only then is input released.
        canvasGroup.alpha = 1f;
        refreshing = false;
    }

    private void ActivateCostume() {
        for (int i = 0; i < costumes.Length; i++) {
            costumes[i].SetActive(i == costumeViewedByUserIndex);
        }
        // Must run after RefreshUI has set selectButton, because the tick mirrors its hidden
        // state.
        tickSelection.SetActive(availableCostumes.Count > 0 && !selectButton.activeSelf);
    }

    public void Show(bool show) {
        // Before loading finishes this does nothing, so the picker cannot be shown half built.
        if (initialized) costumesGO.SetActive(show);
    }

    public void PreviousCostume() {
        if (refreshing) return;

        refreshing = true;
        costumeViewedByUserIndex--;
        RefreshUI();
    }

    public void NextCostume() {
        if (refreshing) return;

        refreshing = true;
        costumeViewedByUserIndex++;
        RefreshUI();
    }

    public void SelectCostume() {
        if (refreshing) return;

        refreshing = true;
        // CostumesManager updates selectedCostumes in place through ref; the choice is also saved,
        // and the next refresh skips the fade.
        CostumesManager.SelectCostume(ref selectedCostumes, availableCostumes[costumeViewedByUserIndex]);
        lastSelectedCostume = availableCostumes[costumeViewedByUserIndex];
        PlayerPrefs.SetString("LastSelectedCostume", lastSelectedCostume);
        notAnimateAlpha = true;

        RefreshUI();
    }
}
