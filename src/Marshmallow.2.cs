/*
 * Registers this Animator with GameController as MARSHMALLOW once at start.
 */
using UnityEngine;

public class Marshmallow : MonoBehaviour {
	void Start () {
		GameController.instance.CharacterLoaded(GetComponent<Animator>(), Character.MARSHMALLOW);
	}
}
