/*
 * Decides at Start whether this reflection camera stays in use. On wide screens or very low
 * quality the object is turned off, right away or after the start animation on the PAINT tutorial
 * level. Otherwise the camera's orthographic size is divided by the level scale.
 */
using UnityEngine;

public class GroundReflection : MonoBehaviour
{
    void Start()
    {
        // A 16:9 screen has an aspect of about 1.778, which passes the 1.77 threshold.
        if( Camera.main.aspect >= 1.77f || Singleton<AppConfig>.Instance.Quality == QualityLevel.VERY_LOW)
        {            
            if ( Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.PAINT )
            {
                Messenger.AddListener("StartAnimationEnded",OnStartAnimationEnded);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        else
        {
            // For example, an orthographic size of 5 with a level scale of 2 becomes 2.5. A scale
            // of 0 would give infinity.
            GetComponent<Camera>().orthographicSize /= Level.Instance.SelectedLevel.scale; 
        }
    }

    void OnStartAnimationEnded()
    {
        // The listener removes itself before deactivating, so it runs only once.
        Messenger.RemoveListener("StartAnimationEnded",OnStartAnimationEnded);
        gameObject.SetActive(false);        
    }
}
