using UnityEngine;
using UnityEngine.SceneManagement;

public class JumpToScene : MonoBehaviour
{
    public void Jump(string scene)
    {
        // This loads by name or path, and the scene must be listed in the build settings.
        SceneManager.LoadScene(scene);
    }
}
