/*
 * Drives one numbered objective marker. Configure sets the backgrounds, tick, number and particles
 * from the completed and selected flags. It also shows the graphic at the given index and fills
 * any unset particle fields from that graphic's first two children. PrepareLevelWonAnimation
 * resets the graphic to the curve's start scale with particles off. PlayLevelWonAnimation then
 * scales it along levelWonScale over scaleAnimTime seconds.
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

    private GameObject graphicChosen;

    public float scaleAnimTime = 0.5f;

    public void Configure (int number, bool completed = false, bool selected = false)
    {
		if (completedBg != null)
        {
			completedBg.SetActive (completed);
		}

        if (tickImage != null)
        {
            tickImage.gameObject.SetActive(completed);
        }

        if (selectedBg != null)
        {
            // Completed items also get the selected background, so both states share that
            // highlight.
            selectedBg.SetActive(completed || selected);
        }

        if (selectedParticles != null)
        {
            selectedParticles.SetActive(selected);
        }

        if (numberText != null)
        {
            // number is zero-based, so index 0 displays "1".
            numberText.text = (number + 1).ToString();
        }

        if (numberText != null)
        {
            numberText.gameObject.SetActive(!completed);
        }

        // An out-of-range or null entry leaves graphicChosen unset, so the animation methods then
        // only touch particles and backgrounds.
        if (graphics != null && graphics.Length > number && graphics[number] != null)
        {
            graphics[number].SetActive(true);
            graphicChosen = graphics[number];

            // Values assigned in the inspector take precedence; child 0 is used only when
            // selectedParticles is empty.
            if (selectedParticles == null && graphicChosen.transform.childCount > 0)
                selectedParticles = graphicChosen.transform.GetChild(0).gameObject;

            if (unlockParticles == null && graphicChosen.transform.childCount > 1)
                unlockParticles = graphicChosen.transform.GetChild(1).gameObject;
        }
	}

	public void PrepareLevelWonAnimation()
	{
        if (graphicChosen != null)
        {
            graphicChosen.transform.localScale = new Vector3(levelWonScale.Evaluate(0), levelWonScale.Evaluate(0), levelWonScale.Evaluate(0));
        }

        if (selectedParticles != null)
            selectedParticles.SetActive(false);

        if (unlockParticles != null)
            unlockParticles.SetActive(false);

        if(selectedBg != null)
        {
            selectedBg.SetActive(true);
        }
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

	private IEnumerator LevelWonAnimation()
	{
		float elapsedTime = 0;
		float actualScale = levelWonScale.Evaluate(0);

        if (graphicChosen != null)
        {
            graphicChosen.transform.localScale = new Vector3(actualScale, actualScale, actualScale);
        }

        // Unlock particles win; selected particles play only when no unlock object exists.
        if (unlockParticles != null)
            unlockParticles.SetActive(true);
        else if (selectedParticles != null)
            selectedParticles.SetActive(true);

        while (elapsedTime <= scaleAnimTime)
		{
			// With scaleAnimTime 0.5 and elapsedTime 0.25, the curve is read at 0.5.
			actualScale = levelWonScale.Evaluate (elapsedTime/scaleAnimTime);
            if (graphicChosen != null)
            {
                graphicChosen.transform.localScale = new Vector3(actualScale, actualScale, actualScale);
            }

            yield return null;
			// Time is added after the yield, so the first frame uses the curve's value at 0.
			elapsedTime += Time.deltaTime;
		}

        if (graphicChosen != null)
        {
		    // The loop can end just past scaleAnimTime without reading the curve at 1, so this
		    // snaps to the final scale.
		    graphicChosen.transform.localScale = new Vector3(levelWonScale.Evaluate(1), levelWonScale.Evaluate(1), levelWonScale.Evaluate(1));
        }
    }
}
