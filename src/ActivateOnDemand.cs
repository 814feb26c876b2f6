using UnityEngine;

public class ActivateOnDemand : MonoBehaviour 
{
	public GameObject [] elementsToActivate;
	
	/// <summary>
	/// Null slots are skipped; objects already active stay active.
	/// </summary>
	public void ActivateElements() {
		foreach (GameObject element in elementsToActivate) {
			if (element != null) {
				element.SetActive(true);
			}
		}
	}
}
