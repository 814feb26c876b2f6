using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EventPedestal : MonoBehaviour
{
    public int number;
    public float clickDelay = 0.4f;
    public Text numberText;
    public TextMeshPro numberTextMesh;
    public Transform indicatorParent;
    public IndicatorPosition indicatorPosition;
    public Animator animator;
    public float completedAnimationTime;
    public bool reachable = true;

    public List<GameObject> deactivableElements;
    public List<GameObject> inactiveElements;
    public GameObject tintableElementsParent;
    public Color activeColor;
    public Color inactiveColor;

    public GameObject clickParticles;
    public GameObject nextLevelParticles;

    public bool alwaysDeactivateOnStart;
    public AudioClip completeLevelAnimationClip;

    protected bool interactable;
    protected bool alreadyClicked;

    public void OnDrawGizmos()
    {
        if ( indicatorParent != null )
        {
            Gizmos.color = Color.green;
            Gizmos.DrawCube( indicatorParent.position, Vector3.one / 4.0f );
        }
    }

    public virtual void Start()
    {
        if (indicatorParent == null)
        {
            indicatorParent = this.transform;
        }

        if (numberText != null)
        {
            // number is zero-based and the label shows it one-based, so pedestal 0 reads "1".
            numberText.text = (number + 1).ToString();
        }

        if(numberTextMesh != null)
        {
            numberTextMesh.text = (number + 1).ToString();
        }


        // number indexes the event's levels directly and must lie inside that array; with no
        // running event the pedestal is never interactable.
        LevelData levelData = Singleton<EventsManager>.Instance.WeekendEvent != null ? Singleton<EventsManager>.Instance.WeekendEvent.levels[number] : null;
        interactable = levelData != null && levelData.IsAvailable();

        WeekendEventSavegame savegame = Singleton<EventsManager>.Instance.WeekendEvent != null ? Singleton<EventsManager>.Instance.WeekendEvent.Progress : null;

        // Caso de ultimo nivel activo == uno de los pedestales
        if(savegame != null && savegame.levelWon == true && savegame.currentLevel == (number + 1))
        { 
            // currentLevel is one past this pedestal, so this is the level just won; its final
            // look is left to the completion animation.
            PrepareForCompleteLevelAnimation();
        }
        // Caso de niveles de pedestal ya pasados
        else if(savegame != null)
        {
            // && binds tighter than ||: greyed out when the last rewarded checkpoint lies beyond
            // this pedestal, or when the player has passed it and progress was not reset.
            if( (savegame.checkpointsRewarded.Count) > 0 && savegame.checkpointsRewarded.Last() > number || 
                (( savegame.currentLevel > number ) && (savegame.resetProgress == false))
              )
            {
                SetActiveState(false); 
            }
        }

        SetActualLevelState(interactable);
    }

    public virtual void SetActiveState(bool active)
    {
        if (deactivableElements != null && deactivableElements.Count > 0)
        {
            foreach(GameObject o in deactivableElements)
            {
                o.SetActive(active);
            }
        }

        if (inactiveElements != null && inactiveElements.Count > 0)
        {
            foreach (GameObject o in inactiveElements)
            {
                o.SetActive(!active);
            }
        }

        if(tintableElementsParent != null)
        {
            Renderer[] renderers = tintableElementsParent.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                foreach (Material material in renderer.materials)
                {
                    // Reading renderer.materials gives this renderer its own material copies, so
                    // the tint reaches only this pedestal.
                    material.SetColor("_Color", active ? activeColor : inactiveColor);
                }
            }

            TextMeshPro[] textMeshes = tintableElementsParent.GetComponentsInChildren<TextMeshPro>();
            foreach(TextMeshPro textMesh in textMeshes)
            {
                textMesh.color = active ? activeColor : inactiveColor;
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
            // The animator can be disabled in the scene and must be enabled before Play takes
            // effect.
            if (!animator.enabled) animator.enabled = true;
            animator.Play("LevelCompleted");

            if(completeLevelAnimationClip != null)
            {
                SoundManager.Instance.PlayOneShot(completeLevelAnimationClip);
            }
        }
    }

    public virtual void OnClick()
    {
        // alreadyClicked stays set until EventPedestalClicked runs, so repeated taps during
        // clickDelay are ignored.
        if(!Overlay.Instance.IsShowed && !alreadyClicked)
        {
            alreadyClicked = true;

            if( clickParticles != null)
            {
                clickParticles.SetActive(true);
            }
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.dailyRewardCollect);

            // Invoke finds the method by its name, so renaming EventPedestalClicked makes this
            // call quietly do nothing.
            Invoke("EventPedestalClicked", clickDelay);
        }
    }

    public void EventPedestalClicked()
    {
        Messenger.Broadcast<LevelData>("EventLevelSelected", Singleton<EventsManager>.Instance.WeekendEvent.levels[number]);

        // Cleared only after the broadcast, so the pedestal can be tapped again once the level
        // popover has been asked for.
        alreadyClicked = false;
    }

	/// <summary>
	/// Taps over any UI-layer object are dropped. Among the interactable pedestals under the ray,
	/// the one whose point 0.8 units above its origin lies closest on screen gets the click, even
	/// when that is not this pedestal.
	/// </summary>
	void OnMouseUpAsButton()
	{
        if (EventSystem.current != null)
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = Input.mousePosition;

            List<RaycastResult> raycastResults = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, raycastResults);

            foreach (RaycastResult raycastResult in raycastResults)
            {
                if (LayerMask.LayerToName(raycastResult.gameObject.layer) == "UI")
                {
                    return;
                }
            }

            RaycastHit[] hits = Physics.RaycastAll(UnityEngine.Camera.main.ScreenPointToRay(pointerData.position));
            var dict = new Dictionary<EventPedestal, float>();
            foreach (RaycastHit hit in hits)
            {
                EventPedestal element = hit.collider.GetComponent<EventPedestal>();
                if (element != null && element.interactable)
                {
                    Vector2 screenPosition = UnityEngine.Camera.main.WorldToScreenPoint(element.transform.position + Vector3.up * 0.8f);
                    dict[element] = (screenPosition - pointerData.position).magnitude;
                }
            }

            // Starts with this pedestal (if interactable) at a distance of one screen width; any
            // hit pedestal closer on screen replaces it.
            var nearestItem = new KeyValuePair<EventPedestal, float>(interactable ? this : null, Screen.width);
            foreach (KeyValuePair<EventPedestal, float> pair in dict)
            {
                if (nearestItem.Key == null || pair.Value < nearestItem.Value)
                {
                    nearestItem = pair;
                }
            }

            if (nearestItem.Key != null)
            {
                nearestItem.Key.OnClick();
            }
        }
    }
}
