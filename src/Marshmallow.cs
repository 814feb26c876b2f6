/*
 * Reports its animator to the game controller as Character.MARSHMALLOW on start; a GameController
 * instance must exist by then.
 */
using UnityEngine;

public class Marshmallow : MonoBehaviour 
{
	void Start () 
    {
        GameController.instance.CharacterLoaded(GetComponent<Animator>(), Character.MARSHMALLOW);
	}
}
