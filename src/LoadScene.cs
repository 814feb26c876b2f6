/*
 * Loads a scene by its build index when LoadSceneByIndex is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
	public void LoadSceneByIndex (int index)
	{
		SceneManager.LoadScene(index);
	}
}
