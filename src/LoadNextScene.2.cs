/*
 * Loads the scene one build index after the currently active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class LoadNextScene : MonoBehaviour 
{
	public void NextLevel()
	{
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex+1);
	}
}
