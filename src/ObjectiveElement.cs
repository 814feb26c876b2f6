/*
 * One level marker in the progress strip. Configure sets its completed or selected look, its
 * one-based number and a per-level graphic, and takes particle objects from that graphic's
 * children when none are assigned. PrepareLevelWonAnimation and PlayLevelWonAnimation must run in
 * that order. The first hides the particles and sets the graphic to the curve's start scale. The
 * second turns on the particles and scales along levelWonScale.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ObjectiveElement : MonoBehaviour
{
    public Text numberText;

    public GameObject completedBg;

    public GameObject selectedBg;

    public GameObject unlockParticles;
    public GameObject selectedParticles;

    public GameObject[] graphics;
    public AnimationCurve levelWonScale;

    public Image tickImage;

    GameObject graphicChosen;

    public float scaleAnimTime = 0.5f;

    /// <summary>
    /// Completed shows the background and tick and hides the number; selectedBg shows when
    /// completed or selected. Example: number 3 shows "4" and turns on graphics[3] if the array has
    /// at least four entries.
    /// </summary>
    public void Configure(int number, bool completed = false, bool selected = false)
    {
        if (completedBg != null) completedBg.SetActive(completed);
        if (tickImage != null) tickImage.gameObject.SetActive(completed);
        if (selectedBg != null) selectedBg.SetActive(completed || selected);
        if (selectedParticles != null) selectedParticles.SetActive(selected);
        if (numberText != null)
        {
            numberText.text = (number + 1).ToString();
        }
        if (numberText != null) numberText.gameObject.SetActive(!completed);

        if(graphics != null && graphics.Length > number && graphics[number] != null)
        {
            graphics[number].SetActive(true);
            graphicChosen = graphics[number];

            // Child 0 of the chosen graphic is the fallback for the selected particles, and child
            // 1 for the unlock particles.
            if(selectedParticles == null && graphicChosen.transform.childCount > 0)
            {
                selectedParticles = graphicChosen.transform.GetChild(0).gameObject;
            }
            if(unlockParticles == null && graphicChosen.transform.childCount > 1)
            {
                unlockParticles = graphicChosen.transform.GetChild(1).gameObject;
            }
        }
    }

    public void PrepareLevelWonAnimation()
    {
        if(graphicChosen != null)
        {
            graphicChosen.transform.localScale = new Vector3(levelWonScale.Evaluate(0f), levelWonScale.Evaluate(0f), levelWonScale.Evaluate(0));
        }

        if (selectedParticles != null) selectedParticles.SetActive(false);
        if (unlockParticles != null) unlockParticles.SetActive(false);
        if (selectedBg != null) selectedBg.SetActive(true);
    }

    public void PlayLevelWonAnimation()
    {
        StartCoroutine(LevelWonAnimation());
    }

    public void TurnOffParticles()
    {
        if (selectedParticles != null)
            selectedParticles.SetActive(false);

        if (unlockParticles != null)
            unlockParticles.SetActive(false);
    }

    IEnumerator LevelWonAnimation()
    {
        float elapsedTime = 0;
        float actualScale = levelWonScale.Evaluate(0f);

        if(graphicChosen != null)
        {
            graphicChosen.transform.localScale = new Vector3(actualScale, actualScale, actualScale);
        }

        // The unlock particles are used when present; otherwise the selected particles are.
        if (unlockParticles != null)
        {
            unlockParticles.SetActive(true);
        }
        else if (selectedParticles != null)
        {
            selectedParticles.SetActive(true);
        }

        // Scales from curve time 0 to 1 over scaleAnimTime, then snaps to the curve's end value,
        // since frame steps overshoot or fall short.
        while (elapsedTime <= scaleAnimTime)
        {
            actualScale = levelWonScale.Evaluate(elapsedTime / scaleAnimTime);

            if(graphicChosen != null)
            {
                graphicChosen.transform.localScale = new Vector3(actualScale, actualScale, actualScale);
            }

            yield return null;
            elapsedTime += Time.deltaTime;
        }

        if(graphicChosen != null)
        {
            graphicChosen.transform.localScale = new Vector3(levelWonScale.Evaluate(1f), levelWonScale.Evaluate(1f), levelWonScale.Evaluate(1f));
        }
    }
}
