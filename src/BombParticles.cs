using UnityEngine;

public class BombParticles : MonoBehaviour
{

    // Use this for initialization
    void Start () {
        // Each bomb effect removes itself 1.9 seconds after it starts.
        Destroy(gameObject, 1.9f);
    }
    
}
