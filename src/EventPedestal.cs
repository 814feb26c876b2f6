/*
 * Represents one level pedestal on the event map, tied by number to an entry in the weekend
 * event's levels. Start writes number + 1 on the labels, decides whether the pedestal is
 * interactable from its level data, and uses saved progress either to prepare the completion
 * animation or to grey out passed levels. Taps arrive through OnMouseUpAsButton, which ignores
 * taps over UI and picks the closest interactable pedestal under the pointer. OnClick plays
 * feedback and, after clickDelay, EventPedestalClicked broadcasts "EventLevelSelected" for
 * EventMapUIController. Subclasses can override the virtual state and animation methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class EventPedestal : MonoBehaviour
{
    /// <summary>
    /// Zero-based index into WeekendEvent.levels; players see number + 1.
    /// </summary>
    public int number;
    public Text numberText;
    public TextMeshPro numberTextMesh;
    public Transform indicatorParent;
    public IndicatorPosition indicatorPosition;
    public Animator animator;
    public float completedAnimationTime;
    public float clickDelay = 0.4f;

    public List<GameObject> deactivableElements;
    public List<GameObject> inactiveElements;
    public GameObject tintableElementsParent;
    public Color activeColor;
    public Color inactiveColor;

    public GameObject clickParticles;
    public GameObject nextLevelParticles;

    public bool alwaysDeactivateOnStart;

    public AudioClip completeLevelAnimationClip;

    protected bool interactable = false;
    /// <summary>
    /// Set by OnClick and cleared by the delayed EventPedestalClicked, so repeated taps inside
    /// clickDelay are ignored.
    /// </summary>
    protected bool alreadyClicked = false;

    /// <summary>
    /// NonSerialized, so it always starts as true at runtime instead of taking a saved scene value.
    /// </summary>
    [System.NonSerialized]
    public bool reachable = true;

    #region Public methods

    public void OnDrawGizmos()
    {
        if (indicatorParent != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawCube(indicatorParent.position, Vector3.one / 4);
        }
    }

    public virtual void Start()
    {
        if (indicatorParent == null)
        {
            indicatorParent = transform;
        }

        if (numberText != null)
        {
            numberText.text = (number + 1).ToString();
        }

        if (numberTextMesh != null)
        {
            numberTextMesh.text = (number + 1).ToString();
        }

        // Without a weekend event, both the level and the progress are null, so the pedestal is
        // not interactable and keeps its default look.
        LevelData levelData = Singleton<EventsManager>.Instance.WeekendEvent != null ? Singleton<EventsManager>.Instance.WeekendEvent.levels[number] : null;
        interactable = levelData != null && levelData.IsAvailable();

        WeekendEventSavegame savegame = Singleton<EventsManager>.Instance.WeekendEvent != null ? Singleton<EventsManager>.Instance.WeekendEvent.Progress : null;

        // When a level was just won and currentLevel equals number + 1 (pedestal 4 when
        // currentLevel is 5), this pedestal is prepared for the completion animation instead of
        // taking the normal inactive state.
        if (savegame != null && savegame.levelWon && savegame.currentLevel == number + 1)
        {
            PrepareForCompleteLevelAnimation();
        }
        else if (savegame != null)
        {
            // Because && binds tighter than ||, the pedestal turns inactive when the last rewarded
            // checkpoint lies beyond it, or when progress has passed it without a reset; for
            // example, currentLevel 3 without a reset greys out pedestals 0 to 2.
            if (savegame.checkpointsRewarded.Count > 0 && savegame.checkpointsRewarded.Last() > number || savegame.currentLevel > number && !savegame.resetProgress)
            {
                SetActiveState(false);
            }
        }

        SetActualLevelState(interactable);
    }

    /// <summary>
    /// deactivableElements are shown only while active, inactiveElements only while inactive, and
    /// everything under tintableElementsParent is coloured with activeColor or inactiveColor.
    /// </summary>
    public virtual void SetActiveState(bool active)
    {
        if (deactivableElements != null && deactivableElements.Count > 0)
        {
            foreach (GameObject g in deactivableElements)
            {
                g.SetActive(active);
            }
        }

        if (inactiveElements != null && inactiveElements.Count > 0)
        {
            foreach (GameObject g in inactiveElements)
            {
                g.SetActive(!active);
            }
        }

        if (tintableElementsParent != null)
        {
            foreach (Renderer r in tintableElementsParent.GetComponentsInChildren<Renderer>())
            {
                // Renderer.materials returns this renderer's own material instances, so tinting
                // one pedestal does not recolour others that share the material.
                foreach (Material m in r.materials)
                {
                    m.SetColor("_Color", active ? activeColor : inactiveColor);
                }
            }

            foreach (TextMeshPro r in tintableElementsParent.GetComponentsInChildren<TextMeshPro>())
            {
                r.color = active ? activeColor : inactiveColor;
            }
        }
    }

    public virtual void SetActualLevelState(bool actualLevel)
    {
        if (nextLevelParticles != null)
        {
            nextLevelParticles.SetActive(actualLevel);
        }
    }

    public virtual void PrepareForCompleteLevelAnimation()
    {
        if (alwaysDeactivateOnStart)
        {
            SetActiveState(false);
        }
    }

    public virtual void PlayCompleteLevelAnimation()
    {
        if (animator != null)
        {
            // The animator may be disabled in the scene, so it is enabled before the
            // "LevelCompleted" state is played.
            if (!animator.enabled)
            {
                animator.enabled = true;
            }

            animator.Play("LevelCompleted");

            if (completeLevelAnimationClip != null)
            {
                //Add sound
                SoundManager.Instance.PlayOneShot(completeLevelAnimationClip);
            }
        }
    }

    public virtual void OnClick()
    {
        // Ignored while the overlay is showing or while an earlier click is still waiting for its
        // delayed broadcast.
        if (!Overlay.Instance.IsShowed && !alreadyClicked)
        {
            alreadyClicked = true;

            if (clickParticles != null)
            {
                clickParticles.SetActive(true);
            }

            //Add sound
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.dailyRewardCollect);

            // Invoke looks up the method by its name string, so renaming EventPedestalClicked
            // stops the delayed broadcast without any compile error.
            Invoke("EventPedestalClicked", clickDelay);
        }
    }

    public void EventPedestalClicked()
    {
        Messenger.Broadcast<LevelData>("EventLevelSelected", Singleton<EventsManager>.Instance.WeekendEvent.levels[number]);
        alreadyClicked = false;
    }

    #endregion Public methods

    void OnMouseUpAsButton()
    {
        if (EventSystem.current != null)
        {
            PointerEventData ped = new PointerEventData(EventSystem.current);
            ped.position = Input.mousePosition;

            List<RaycastResult> raysastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(ped, raysastResults);

            // A tap that also hits anything on the "UI" layer is ignored, so buttons drawn over
            // the map win.
            foreach (RaycastResult r in raysastResults)
            {
                if (r.gameObject.layer == LayerMask.NameToLayer("UI"))
                {
                    return;
                }
            }

            // Among the interactable pedestals hit by the ray, the one whose point 0.8 units above
            // its pivot is closest on screen to the tap gets the click.
            RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(ped.position));
            Dictionary<EventPedestal, float> mapPedestals = new Dictionary<EventPedestal, float>();
            foreach (RaycastHit hit in hits)
            {
                EventPedestal pedestal = hit.collider.GetComponent<EventPedestal>();
                if (pedestal != null && pedestal.interactable)
                {
                    Vector2 pos = (Vector2)Camera.main.WorldToScreenPoint(pedestal.transform.position + Vector3.up * 0.8f);
                    mapPedestals[pedestal] = (pos - ped.position).magnitude;
                }
            }

            // The search starts from this pedestal at distance Screen.width if it is interactable,
            // otherwise empty; any hit pedestal that is closer replaces it, and if nothing is
            // interactable no click happens.
            KeyValuePair<EventPedestal, float> pair = new KeyValuePair<EventPedestal, float>(interactable ? this : null, Screen.width);
            foreach (KeyValuePair<EventPedestal, float> p in mapPedestals)
            {
                if (pair.Key == null || p.Value < pair.Value)
                {
                    pair = p;
                }
            }

            if (pair.Key != null)
            {
                pair.Key.OnClick();
            }
        }
    }
}
