using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventProgressDrawer : MonoBehaviour {
    public GameObject objectiveElement_BigLeft;
	public GameObject objectiveElement_BigCentre;
	public GameObject objectiveElement_BigRight;

	public GameObject objectiveElement_SmallLeft;
	public GameObject objectiveElement_SmallCentre;

    public float unlockAnimationTime = 0.7f;
    public float unlockAnimationDelay = 0.5f;
    public float unlockSpritesSizeRatio = 0.856f;

    ObjectiveElement actual;
    List<GameObject> spawned = new List<GameObject>();


    /// <summary>
    /// Expects checkpoints in ascending level order. The row spans from the previous checkpoint
    /// level (or 0) up to the first checkpoint above currentLevel. With checkpoints 5 and 10 and
    /// currentLevel 7: small slots 5, 6, 8, 9, a big slot 7 and a big right slot 10.
    /// </summary>
    public void Init(bool levelWon = false){

        StopAllCoroutines();
        foreach (GameObject old in spawned)
        {
            if (old != null) Destroy(old);
        }
        spawned.Clear();

        EventFFF2CheckPoint finish = null, start = null;
        for(int i = 0; i < Singleton<EventsManager>.Instance.WeekendEvent.checkpoints.Length; i++){
            if (Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i].level > Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel)
            {
                finish = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i];
                if(i > 0){
                    start = Singleton<EventsManager>.Instance.WeekendEvent.checkpoints[i - 1];
                }
                break;
            }
        }

        // Needs a checkpoint whose level is above currentLevel; without one nothing is drawn.
        if (finish == null)
        {
            return;
        }

        int n0 = start != null ? start.level : 0;
        int n1 = finish.level;

        ObjectiveElement previous = null;
        actual = null;

        for(int i = n0; i < n1; i++){

            ObjectiveElement instance;

            if (i == Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel){
                instance = Instantiate((i == n0) ? this.objectiveElement_BigLeft : this.objectiveElement_BigCentre).GetComponent<ObjectiveElement>();
                // Shown as the current level right away unless a level-won animation will reveal
                // it; level 0 is always shown.
                instance.Configure(i, false, !levelWon || i == 0);
                actual = instance;
            }else{
                instance = Instantiate((i == n0) ? this.objectiveElement_SmallLeft : this.objectiveElement_SmallCentre).GetComponent<ObjectiveElement>();
                instance.Configure(i, (i < Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel), false);

                // The slot just before the current one is the one the animation fills. When
                // currentLevel equals n0 there is no such slot in this row, so no animation plays.
                if (i == Singleton<EventsManager>.Instance.WeekendEvent.Progress.currentLevel - 1)
                {
                    previous = instance;
                }
            }

            // Children are added in level order, which gives their order in the row.
            spawned.Add(instance.gameObject);
            instance.transform.SetParent(this.transform);
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = UnityEngine.Vector3.zero;
            instance.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }

        ObjectiveElement right = Instantiate(this.objectiveElement_BigRight).GetComponent<ObjectiveElement>();
        right.Configure(n1, false, false);
        spawned.Add(right.gameObject);
        right.transform.SetParent(this.transform);
        right.transform.localScale = Vector3.one;
        right.transform.localPosition = UnityEngine.Vector3.zero;
        right.transform.localRotation = Quaternion.Euler(Vector3.zero);

        if(levelWon && previous != null && actual != null){
            StartCoroutine(LevelWonAnimation(previous, actual, unlockAnimationTime, unlockAnimationDelay));
        }
    }

    public void TurnOffParticles()
    {
        if (actual != null)
        {
            actual.TurnOffParticles();
        }
    }


    IEnumerator LevelWonAnimation(ObjectiveElement completed, ObjectiveElement actual, float duration = 0.7f, float delay = 0.5f){

        Image completedImage = completed.completedBg != null ? completed.completedBg.GetComponent<Image>() : null;
        if(completedImage != null){
            completedImage.type = Image.Type.Filled;
            completedImage.fillMethod = Image.FillMethod.Horizontal;
            completedImage.fillAmount = 0.0f;
        }

        if(completed.tickImage != null)
        {
            completed.tickImage.fillAmount = 0.0f;
        }

        if(completed.numberText != null)
        {
            completed.numberText.gameObject.SetActive(true);
        }

        Image actualImage = actual.selectedBg != null ? actual.selectedBg.GetComponent<Image>() : null;
        if(actualImage != null){
            actualImage.type = Image.Type.Filled;
            actualImage.fillMethod = Image.FillMethod.Horizontal;
            actualImage.fillAmount = 0.0f;
        }

        actual.PrepareLevelWonAnimation();

        yield return new WaitForSeconds(delay);

        // The fill time is split by unlockSpritesSizeRatio: 0.7 s at 0.856 gives about 0.599 s for
        // the completed slot and 0.101 s for the current one.
        float durationCompleted = duration * unlockSpritesSizeRatio;
        float durationActual = duration * (1 - unlockSpritesSizeRatio);

        float elapsedTime = 0.0f;
        // The != 0 check prevents dividing by zero when either share is zero.
        while(durationCompleted != 0 && elapsedTime < durationCompleted){

            if(completedImage != null){
                completedImage.fillAmount = (elapsedTime / durationCompleted);
            }

            if(completed.tickImage != null)
            {
                completed.tickImage.fillAmount = (elapsedTime / durationCompleted);
            }

            if(completed.numberText != null)
            {
                completed.numberText.color = new Color(completed.numberText.color.r, completed.numberText.color.g, completed.numberText.color.b, 1 - (elapsedTime / durationCompleted));
            }

            yield return null;

            elapsedTime += Time.deltaTime;
        }

        // The last frame can stop short of full, so the end values are set exactly.
        if (completedImage != null)
        {
            completedImage.fillAmount = 1.0f;
        }

        if (completed.tickImage != null)
        {
            completed.tickImage.fillAmount = 1.0f;
        }

        if (completed.numberText != null)
        {
            completed.numberText.color = new Color(completed.numberText.color.r, completed.numberText.color.g, completed.numberText.color.b, 0);
        }

        elapsedTime = 0.0f;
        while (durationActual != 0 && elapsedTime <= durationActual)
        {

            if (actualImage != null)
            {
                actualImage.fillAmount = (elapsedTime / durationActual);
            }

            yield return null;

            elapsedTime += Time.deltaTime;
        }

        if (actualImage != null)
        {
            actualImage.fillAmount = 1.0f;
        }

        // Runs only after both fills have finished.
        actual.PlayLevelWonAnimation();
    }
}
