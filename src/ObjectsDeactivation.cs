using UnityEngine;

/// <summary>
/// Toggles the active state of listed objects, and optionally of every object tagged Performance.
/// </summary>
public class ObjectsDeactivation : MonoBehaviour {

	public GameObject[] game_objects;
	public bool others;
	private GameObject[] tagged_objects;
		public void ChangeObjectsStatus ()
		{
		for (int i = 0; i < game_objects.Length; i++)
						game_objects [i].SetActive (!game_objects [i].activeSelf);
		if (others) {
			// The tagged objects are found once and kept, so later calls toggle the same set
			// alongside the original list.
			if (tagged_objects == null)
				tagged_objects = GameObject.FindGameObjectsWithTag("Performance");
			for (int j = 0; j < tagged_objects.Length; j++)
				tagged_objects [j].SetActive (!tagged_objects [j].activeSelf);
		}
		}

	
}
