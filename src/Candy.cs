/*
 * Candy that turns into a ball when it reaches the box and is lost when it falls into a hole. A
 * "Hole" trigger plays a water sound, spawns a particle and calls only the base Die. A "BoxBottom"
 * collision plays a full-volume bounce, spawns a particle on the box, then runs this class's Die,
 * which spawns a ball and counts it.
 */
using UnityEngine;

public class Candy : DroppableObject
{
    protected override void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.CompareTag("Hole")) {
            // The candy's x within the level limits is remapped to -0.5..0.5, so a candy at the
            // midpoint passes 0.
            SoundManager.Instance.PlayFallIntoWaterSound(MathUtils.Remap(other.transform.position.x, LevelLimitObject.xMin, LevelLimitObject.xMax, -0.5f, 0.5f));
            if (dieParticle != null) 
            {
                var particle = (GameObject)Instantiate(dieParticle);
                // Puts the particle at the candy's lower edge, 10 units back on z.
                particle.transform.position = transform.position - new Vector3(0, GetComponent<Collider2D>().bounds.extents.y, 10);
                Destroy(particle, 2f);
            }
            // Calling base.Die skips this class's Die, so no ball is spawned here.
            base.Die();
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collision) {
        base.OnCollisionEnter2D(collision);
        if (collision.collider.gameObject.CompareTag("BoxBottom")) {

            //board touching sound
            PlayBounceSound(Vector2.one * 10);
            // particle pop
            if (boxParticle != null) 
            {
                var particle = (GameObject)Instantiate(boxParticle);
                particle.transform.parent = collision.collider.transform;
                particle.transform.localPosition = new Vector3(1.125f, collision.collider.transform.InverseTransformPoint(transform.position).y, -0.7f);
                Destroy(particle, 2f);
            }

            //drop a ball and die
            Die();
        }
    }

    protected override void Die() {
        // A candy that dies in the box leaves a new ball, counted alive and announced as
        // "BallInTheBox".
        var ball = (GameObject)Instantiate(GameController.instance.cannon.pool.ball, transform.position, Quaternion.identity);
        GameController.instance.numBallsAlive++;
        Messenger.Broadcast<Ball>("BallInTheBox", ball.GetComponent<Ball>());

        base.Die();
    }


    protected override void PlayBounceSound(Vector2 incomingVelocity) {
        // Bounces in the first 2 seconds after _startTime are silent.
        if (SoundManager.Instance == null || SoundManager.Instance.GameSounds == null || Time.time - _startTime < 2f) {
            return;
        }
        // Tiers by speed: from 9 full volume, from 6 0.85, from 2.5 0.7, from 1 0.3, below 1
        // silent.
        if (incomingVelocity.magnitude >= 9f) {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.candy);
        }
        else if(incomingVelocity.magnitude >= 6f)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.candy, 0.85f);

        }
        else if(incomingVelocity.magnitude >= 2.5f)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.candy, 0.7f);
        }
        else if(incomingVelocity.magnitude >= 1f)
        {
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.candy, 0.3f);
        }


    }
}
