using UnityEngine;

/// <summary>
/// Toggles the active state of listed objects, and optionally of every object tagged Performance.
/// </summary>
public class ObjectsDeactivation : MonoBehaviour {

	public GameObject[] game_objects;
	public bool others;
		public void ChangeObjectsStatus ()
		{
		for (int i = 0; i < game_objects.Length; i++)
						game_objects [i].SetActive (!game_objects [i].activeSelf);
		if (others) {
			// This replaces the serialized list, so later calls toggle the tagged objects found
			// here instead of the original list.
			game_objects = GameObject.FindGameObjectsWithTag("Performance");
			for (int j = 0; j < game_objects.Length; j++)
				game_objects [j].SetActive (!game_objects [j].activeSelf);
		}
		}

	
}
