/*
 * Any 2D collision spawns dieParticle at the ball's position and destroys the ball.
 */
using UnityEngine;

public class DummyBall : MonoBehaviour 
{
    public GameObject dieParticle;

    void OnCollisionEnter2D(Collision2D collision)
    {
        Instantiate(dieParticle, transform.position, Quaternion.identity);
        Destroy(gameObject);
    }
}
