/*
 * Builds the strip of level markers from the last passed checkpoint up to the next one, and can
 * animate the step from the level just won to the current one. Init finds the next checkpoint in
 * the weekend event, creates one marker per level in the span plus the checkpoint on the right,
 * and keeps the current level's marker in actual for TurnOffParticles. After a win, a coroutine
 * fills the previous marker, then the current one, and hands over to the current marker's scale
 * animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class EventProgressDrawer : MonoBehaviour
{
    public GameObject objectiveElement_BigLeft;
    public GameObject objectiveElement_BigCentre;
    public GameObject objectiveElement_BigRight;
    public GameObject objectiveElement_SmallLeft;
    public GameObject objectiveElement_SmallCentre;

    ObjectiveElement actual;
    List<GameObject> spawned = new List<GameObject>();

    public float unlockAnimationTime = 0.7f;
    public float unlockAnimationDelay = 0.5f;
    public float unlockSpritesSizeRatio = 0.856f;

    public void Init( bool levelWon = false )
    {
        StopAllCoroutines();
        foreach (GameObject old in spawned)
        {
            if (old != null) Destroy(old);
        }
        spawned.Clear();

        EventFFF2CheckPoint end = null;
        EventFFF2CheckPoint start = null;

        // The first checkpoint whose level is above the current level ends the span. Example:
        // checkpoints 5, 10, 15 and current level 7 give end 10 and start 5; current level 3 gives
        // end 5 with start null, so the span starts at 0.
        for( int i = 0; i < Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Length; i++)
        {
            if(Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i].level > Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel)
            {
                end = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i];
                if(i > 0)
                {
                    start = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i - 1];
                }
                break;
            }
        }
            
        if(end == null)
        {
            return;
        }

        int startLevel = start != null ? start.level : 0;
        int endLevel = end.level;

        ObjectiveElement winned = null;
        actual = null;

        ObjectiveElement li;
        // With start 5, end 10 and current 7: level 7 gets the big centre prefab, 5 the small left
        // one, and 6, 8 and 9 small centre ones, with 6 kept as winned. If the current level
        // equals startLevel, no marker is winned and no animation runs.
        for(int i = startLevel; i < endLevel; i++)
        {
            if(i == Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel)
            {
                li = GameObject.Instantiate(i == startLevel ? objectiveElement_BigLeft : objectiveElement_BigCentre).GetComponent<ObjectiveElement>();
                // After a win, the current marker starts unselected (except level 0) so the unlock
                // animation can reveal it.
                li.Configure(i, false, (!levelWon || i == 0));
                actual = li;
            }
            else
            {
                li = GameObject.Instantiate(i == startLevel ? objectiveElement_SmallLeft : objectiveElement_SmallCentre).GetComponent<ObjectiveElement>();
                li.Configure(i, i < Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel, false);
                if (i == Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel - 1)
                {
                    winned = li;
                }
            }
            spawned.Add(li.gameObject);
            // SetParent keeps world values by default, so scale, position and rotation are reset
            // to those of a plain child.
            li.transform.SetParent(transform);
            li.transform.localScale = Vector3.one;
            li.transform.localPosition = Vector3.zero;
            li.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        //For final level paint it like the intermediate levels
        li = GameObject.Instantiate(objectiveElement_BigRight).GetComponent<ObjectiveElement>();
        li.Configure(endLevel, false, false);
        spawned.Add(li.gameObject);
        li.transform.SetParent(transform);
        li.transform.localScale = Vector3.one;
        li.transform.localPosition = Vector3.zero;
        li.transform.localRotation = Quaternion.Euler(Vector3.zero);

        // Both markers must exist; a win that lands on the span's first level leaves the strip
        // static.
        if(levelWon && winned != null && actual != null)
        {
            //Start animation
            StartCoroutine(LevelWonAnimation(winned, actual, unlockAnimationTime, unlockAnimationDelay));
        }
    }
    
    public void TurnOffParticles()
    {
        if(actual != null)
        {
            actual.TurnOffParticles();
        }
    }

    /// <summary>
    /// The parameter actual hides the field of the same name. Both markers are first set to their
    /// start state: fills at zero, tick empty, number text visible.
    /// </summary>
    IEnumerator LevelWonAnimation(ObjectiveElement completed, ObjectiveElement actual, float duration = 0.7f, float delay = 0.5f)
    {
        Image completedImage = completed.completedBg != null ? completed.completedBg.GetComponent<Image>() : null;
        if (completedImage != null)
        {
            completedImage.type = Image.Type.Filled;
            completedImage.fillMethod = Image.FillMethod.Horizontal;
            completedImage.fillAmount = 0;
        }

        if(completed.tickImage != null)
        {
            completed.tickImage.fillAmount = 0;
        }

        if(completed.numberText != null)
        {
            completed.numberText.gameObject.SetActive(true);
        }

        Image actualImage = actual.selectedBg != null ? actual.selectedBg.GetComponent<Image>() : null;
        if (actualImage != null)
        {
            actualImage.type = Image.Type.Filled;
            actualImage.fillMethod = Image.FillMethod.Horizontal;
            actualImage.fillAmount = 0;
        }

        actual.PrepareLevelWonAnimation();
        //Wait
        yield return new WaitForSeconds(delay);

        //Play animation
        float durationCompleted = duration * unlockSpritesSizeRatio;
        float durationActual = duration * (1f - unlockSpritesSizeRatio);
        float elapsedTime = 0;

        // The non-zero checks stop a division by zero; the number fades out as the fill and tick
        // grow.
        while(durationCompleted != 0 && elapsedTime < durationCompleted)
        {
            if (completedImage != null)
            {
                completedImage.fillAmount = elapsedTime / durationCompleted;
            }
            if(completed.tickImage != null)
            {
                completed.tickImage.fillAmount = elapsedTime / durationCompleted;
            }
            if(completed.numberText != null)
            {
                completed.numberText.color = new Color(completed.numberText.color.r, completed.numberText.color.g, completed.numberText.color.b, 1f - elapsedTime / durationCompleted);
            }

            yield return null;
            elapsedTime += Time.deltaTime;
        }
        // Frame steps rarely land on the end, so final values are set explicitly.
        if (completedImage != null)
        {
            completedImage.fillAmount = 1;
        }
        if(completed.tickImage != null)
        {
            completed.tickImage.fillAmount = 1;
        }
        if(completed.numberText != null)
        {
            completed.numberText.color = new Color(completed.numberText.color.r, completed.numberText.color.g, completed.numberText.color.b, 0);
        }

        elapsedTime = 0;
        while(durationActual != 0 && elapsedTime <= durationActual)
        {
            if (actualImage != null)
            {
                actualImage.fillAmount = elapsedTime / durationActual;
            }

            yield return null;
            elapsedTime += Time.deltaTime;
        }

        if (actualImage != null)
        {
            actualImage.fillAmount = 1;
        }

        actual.PlayLevelWonAnimation();
    }

}
