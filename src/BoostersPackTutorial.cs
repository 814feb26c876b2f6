using UnityEngine;

public class BoostersPackTutorial : MonoBehaviour {
	public Transform aimIcon;
	public Transform pointIcon;
	public Transform lastClic;
	public GameObject blackTex;

	private Transform iconSavedPosition;

	private Vector3 tempVector;

	public void SetTutorialInitialStep(Transform iconPosition) {
	
		iconSavedPosition = iconPosition;

		// The icon's position is converted into this object's local space. The z nudge is undone
		// afterwards, so tempVector holds the plain local point that Reposition compares against.
		tempVector = gameObject.transform.InverseTransformPoint(iconPosition.position);
		tempVector.z -= .1f;

		aimIcon.localPosition = new Vector3( tempVector.x , tempVector.y , aimIcon.localPosition.z);

		tempVector.z += .1f;

		pointIcon.gameObject.SetActive (false);

		Invoke ("Reposition", .25f);
	}

	/// <summary>
	/// Keeps tracking the button every 0.5 s while it moves. It stops once two checks match.
	/// </summary>
	private void Reposition() {
		if(tempVector != gameObject.transform.InverseTransformPoint(iconSavedPosition.position)) {       //		Si en algun momento cambiara a otra posicion el boton...
			
			tempVector = gameObject.transform.InverseTransformPoint(iconSavedPosition.position);
			tempVector.z -= .1f;
			
			aimIcon.localPosition = new Vector3( tempVector.x , tempVector.y , aimIcon.localPosition.z);
			
			tempVector.z += .1f;

			Invoke ("Reposition", .5f);
		}
	}
	
	public void SetTutorialFinalStep()
	{
		aimIcon.gameObject.SetActive (false);
		blackTex.SetActive (false);
		pointIcon.gameObject.SetActive (true);

		if (SoundManager.Instance.GameSounds != null)
			SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.extraBall, 1, 0, null);
	}

	public void MoveClic() {
		// A "Bomb"-tagged object must exist, otherwise bomb is null and this throws.
		GameObject bomb = GameObject.FindWithTag("Bomb");

		Vector3 position = gameObject.transform.InverseTransformPoint (bomb.transform.position);
		// Fixed depth so the click marker draws in front.
		position.z = -21;

		lastClic.localPosition = position;
		lastClic.gameObject.SetActive (true);
	}

	public void DisableClic() {
		lastClic.gameObject.SetActive (false);
	}
}
