/*
 * Holds inspector-tunable animation curves and timing values for special-shot pop-up messages; it
 * only stores settings and runs no animation itself.
 */
using UnityEngine;

public class SpecialShotsMessageConfig : MonoBehaviour
{
    public AnimationCurve moveCurve;
    public AnimationCurve scaleCurve;
    public AnimationCurve closeMoveCurve;
    public AnimationCurve closeScaleCurve;

    public float effectSpeed = 2.5f;
    public float scaleFactor = 2f;
    public float timeInCenter = .5f;

    [System.NonSerialized]
    public Vector3 vectorAllOne = new Vector3(1f, 1f, 1f);

    /// <summary>
    /// Unity calls Reset when the component is first added or reset in the editor, restoring these
    /// three defaults while leaving the curves untouched.
    /// </summary>
    private void Reset()
    {
        effectSpeed = 2.5f;
        scaleFactor = 2f;
        timeInCenter = .5f;
    }
}
