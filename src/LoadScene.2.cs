/*
 * Loads a scene by the build index passed to LoadSceneByIndex.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class LoadScene : MonoBehaviour 
{
	public void LoadSceneByIndex(int index)
	{
		SceneManager.LoadScene(index);
	}
}
