/*
 * Tints optional UI elements with summerColor once at Start when a level branch above zero is
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorizeSummerUI : MonoBehaviour {

	public Color summerColor;
	public Image ornament;
	public Image ornament2;
	public Text text;

	// Use this for initialization
	void Start () {
		// Branch 0, or no Level instance, keeps the colors set in the scene.
		if(Level.Instance != null && Level.Instance.GetSelectedLevelBranch () > 0) {
			// Each null check lets any element stay unassigned.
			if(ornament != null) {
				ornament.color = summerColor;
			}

			if(ornament2 != null) {
				ornament2.color = summerColor;
			}

			if(text != null) {
				text.color = summerColor;
			}
		}
	}
}
