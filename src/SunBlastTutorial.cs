/*
 * Places the sun-blast tutorial's aim icon, cursor and click marker in this object's local space
 * over world targets. SetTutorialInitialStep puts the aim icon on a given icon and schedules
 * Reposition, which follows that icon while it moves and stops rescheduling once it holds still.
 * MoveClic shows the marker beside the object tagged Bomb, DisableClic hides it, and
 * SetTutorialFinalStep hides the icon and overlay and plays the extra-ball sound.
 */
using UnityEngine;

public class SunBlastTutorial : MonoBehaviour {
    public Transform aimIcon;
    public Transform lastClic;
    public Transform cursor;
    public GameObject blackTex;
    public Transform sunBlastTutorialTarget;

    Transform iconSavedPosition;
    /// <summary>
    /// Last sampled target position in local space, with its z restored after the -0.1 offset so it
    /// compares with the next sample.
    /// </summary>
    Vector3 tempVector;

    public void SetTutorialInitialStep(Transform iconPosition) {
        iconSavedPosition = iconPosition;

        tempVector = transform.InverseTransformPoint(iconPosition.position);
        tempVector.z = tempVector.z - 0.1f;

        aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, aimIcon.localPosition.z);
        tempVector.z = tempVector.z + 0.1f;
        Invoke("Reposition", 0.25f);
    }

    void Reposition() {
        // A position equal to the last sample means the target has stopped, so Reposition is not
        // rescheduled and the following ends.
        if(tempVector != transform.InverseTransformPoint(iconSavedPosition.position)) {
            tempVector = transform.InverseTransformPoint(iconSavedPosition.position);
            tempVector.z = tempVector.z - 0.1f;
            aimIcon.localPosition = new Vector3(tempVector.x, tempVector.y, aimIcon.localPosition.z);
            cursor.localPosition = new Vector3(tempVector.x, tempVector.y, aimIcon.localPosition.z)+(Vector3.up*0.9f);
            tempVector.z = tempVector.z + 0.1f;
            Invoke("Reposition", 0.5f);
        }
    }

    public void SetTutorialFinalStep() {
        aimIcon.gameObject.SetActive(false);
        blackTex.SetActive(false);

        if(SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall);
    }

    public void MoveClic() {
        GameObject bomb = GameObject.FindWithTag("Bomb");
        Vector3 bombPosition = transform.InverseTransformPoint(bomb.transform.position);
        tempVector = bombPosition;
        // Offsets the marker by (-0.4, -1, -21) from the bomb's local position.
        bombPosition += new Vector3(-0.4f, -1f, -21f);
        lastClic.localPosition = bombPosition;
        lastClic.gameObject.SetActive(true);
    }

    public void DisableClic() {
        lastClic.gameObject.SetActive(false);
    }
}
