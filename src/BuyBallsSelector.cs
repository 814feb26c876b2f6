using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// currentPosition 0 is the five-ball choice, 1 is three and 2 is one, matching scroll positions 1,
/// 0.5 and 0.
/// </summary>
public class BuyBallsSelector : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    public CanvasGroup snowballGroup1;
    public CanvasGroup snowballGroup3;
    public CanvasGroup snowballGroup5;
    public GameObject fireball1;
    public GameObject fireball3;
    public GameObject fireball5;
    public AnimationCurve curve;
    public AnimationCurve positionCurve;
    public ScrollRect scrollRect;
    private Vector3 snowball3Position;
    public int currentPosition = 1;
    public ParticleSystem particles;
    /// <summary>
    /// Counts how many times the picker has been shown. It picks the per-attempt
    /// "continueMoreBalls{n}_{attempt}" entries.
    /// </summary>
    private int attemp = 0;
    private float animTime = 0.3f;
    private Coroutine snapCoroutine;

    public bool Interactable
    {
        get
        {
            return scrollRect.enabled;
        }
        set
        {
            scrollRect.enabled = value;
        }
    }

    void Start()
    {
        // Replaces any inspector-assigned ScrollRect with the one on this object, centred on the
        // three-ball choice.
        scrollRect = GetComponent<ScrollRect>();
        scrollRect.horizontalNormalizedPosition = .5f;
        snowball3Position = snowballGroup3.gameObject.transform.localPosition;
    }

    void OnEnable()
    {
        attemp++;
        SetInitialFireballSprites();
        Transform particlesTransform = particles.transform;
        // Particles restart on the middle choice every time the picker appears.
        particlesTransform.SetParent(snowballGroup3.transform);
        particlesTransform.localPosition = Vector3.zero;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Stops a running snap so it does not fight the drag.
        if (snapCoroutine != null)
            StopCoroutine(snapCoroutine);
        var em = particles.emission;
        em.enabled = false;
        // Emission stops and the particles already alive fade five times faster while dragging.
        particles.playbackSpeed = 5;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        snapCoroutine = StartCoroutine(SnapElem());
    }

    private IEnumerator SnapElem(float forcePosition = -1)
    {

        float scrollPosition = scrollRect.horizontalNormalizedPosition;
        float newPosition = 0;

        // -1 means no forced position, so the code snaps to the nearest of 0, 0.5 or 1.
        if (forcePosition != -1)
        {
            newPosition = forcePosition;
        }
        else
        {
            if (scrollPosition > .75f)
            {
                newPosition = 1;
            }
            else if (scrollPosition > .25)
            {
                newPosition = .5f;
            }
        }

        // 1 gives 0, 0.5 gives 1 and 0 gives 2. Other forced values are truncated by the int cast.
        currentPosition = 2 - (int)(newPosition * 2);

        // Listeners hear of the new choice before the snap animation ends.
        Messenger.Broadcast("MoreBallsChanged");

        float animTimeAcum = 0f;
        while (animTimeAcum < animTime)
        {
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollPosition, newPosition, animTimeAcum / animTime);
            animTimeAcum += Time.deltaTime;
            yield return null;
        }

        // Sets the exact end value, since the lerp loop stops just short of 1.
        scrollRect.horizontalNormalizedPosition = newPosition;

        Transform particlesTransform = particles.transform;
        switch (currentPosition)
        {
            case 0:
                particlesTransform.SetParent(snowballGroup5.transform);
                break;
            case 1:
                particlesTransform.SetParent(snowballGroup3.transform);
                break;
            case 2:
                particlesTransform.SetParent(snowballGroup1.transform);
                break;
        }
        particlesTransform.localPosition = Vector3.zero;
        var em = particles.emission;
        em.enabled = true;
        particles.playbackSpeed = 1;
    }

    public void OnScrollChanged(Vector2 value)
    {
        SetSnowballsPosition(value.x);
    }

    private void SetSnowballsPosition(float hScroll)
    {
        // Each group samples the curve 0.5 apart. Scale is clamped to 1..1.8, and alpha (curve -
        // 0.8) to 0.4..1.
        snowballGroup1.gameObject.transform.localScale = Vector3.one * Mathf.Clamp(curve.Evaluate(hScroll + 0.5f), 1, 1.8f);
        snowballGroup3.gameObject.transform.localScale = Vector3.one * Mathf.Clamp(curve.Evaluate(hScroll), 1, 1.8f);
        snowballGroup5.gameObject.transform.localScale = Vector3.one * Mathf.Clamp(curve.Evaluate(hScroll - 0.5f), 1, 1.8f);

        snowballGroup1.alpha = Mathf.Clamp(curve.Evaluate(hScroll + 0.5f) - 0.8f, 0.4f, 1);
        snowballGroup3.alpha = Mathf.Clamp(curve.Evaluate(hScroll) - 0.8f, 0.4f, 1);
        snowballGroup5.alpha = Mathf.Clamp(curve.Evaluate(hScroll - 0.5f) - 0.8f, 0.4f, 1);

        // The groups sit 180 units apart, measured from the middle group's starting position.
        snowballGroup1.gameObject.transform.localPosition = snowball3Position + new Vector3((positionCurve.Evaluate(hScroll) - 1) * 180f, 0, 0);
        snowballGroup3.gameObject.transform.localPosition = snowball3Position + new Vector3(positionCurve.Evaluate(hScroll) * 180f, 0, 0);
        snowballGroup5.gameObject.transform.localPosition = snowball3Position + new Vector3((positionCurve.Evaluate(hScroll) + 1) * 180f, 0, 0);
    }

    /// <summary>
    /// Unity also sends Reset to MonoBehaviours in the editor. The scroll is re-enabled and centred
    /// 0.5 s later.
    /// </summary>
    public void Reset()
    {
        SetSnowballsPosition(.5f);
        currentPosition = 1;
        Invoke("EnableScrollRect", .5f);
    }

    public void EnableScrollRect()
    {
        scrollRect.enabled = true;
        scrollRect.horizontalNormalizedPosition = .5f;
    }

    public void SetPosition(float position)
    {
        snapCoroutine = StartCoroutine(SnapElem(position));
    }

    private void SetInitialFireballSprites()
    {
        // Shows a fireball marker on each count that has continue boosters configured for this
        // attempt.
        if (AppConfig.Instance.ContinuesBoosters.ContainsKey("continueMoreBalls1_" + attemp))
        {
            fireball1.SetActive(true);
        }
        else
        {
            fireball1.SetActive(false);
        }

        if (AppConfig.Instance.ContinuesBoosters.ContainsKey("continueMoreBalls3_" + attemp))
        {
            fireball3.SetActive(true);
        }
        else
        {
            fireball3.SetActive(false);
        }

        if (AppConfig.Instance.ContinuesBoosters.ContainsKey("continueMoreBalls5_" + attemp))
        {
            fireball5.SetActive(true);
        }
        else
        {
            fireball5.SetActive(false);
        }
    }

    public void SetFireballSprite(string moreballsInAppSelected)
    {
        if (AppConfig.Instance.ContinuesBoosters.ContainsKey(moreballsInAppSelected))
        {
            // If the key exists but lacks FIRE, the marker keeps its current state. Only a missing
            // key hides it.
            if (AppConfig.Instance.ContinuesBoosters[moreballsInAppSelected].Contains(BallType.FIRE))
            {
                switch (currentPosition)
                {
                    case 0:
                        fireball5.SetActive(true);
                        break;
                    case 1:
                        fireball3.SetActive(true);
                        break;
                    case 2:
                        fireball1.SetActive(true);
                        break;
                }
            }
        }
        else
        {
            switch (currentPosition)
            {
                case 0:
                    fireball5.SetActive(false);
                    break;
                case 1:
                    fireball3.SetActive(false);
                    break;
                case 2:
                    fireball1.SetActive(false);
                    break;
            }
        }
    }
}
