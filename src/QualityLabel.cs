/*
 * Writes the configured quality into a child Text at start, doing nothing if none exists.
 */
using UnityEngine.UI;

public class QualityLabel : DebugElement 
{
    Text myText;

    public override void Start()
    {
        base.Start();

        myText = GetComponentInChildren<Text>();

        if (myText != null)
        {
            myText.text = "Quality: " + AppConfig.Instance.Quality;
        }
    }
}
