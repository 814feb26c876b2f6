using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the score popup animation for special shot
/// </summary>
public class SpecialShotMessage : MonoBehaviour
{
    private Transform myTransform;
    private Transform cameraTransform;
    private Vector3 startLocalPos;
    private Vector3 endLocalPos;
    private TileToBooster tileToBoosterManager;
    private SpecialShotsMessageConfig config;
    private Booster booster;
    private int pointsEarned;
    private bool pointsGivenAlready;

    public SpecialShot specialShot;
    public Vector3 safeOffset;
    public Animator signAnimator;
    public ParticleSystem movingParticles;
    public ParticleSystem movingParticlesHead;
    public ParticleSystem arriveToSafeOffsetParticles;
    public ParticleSystem hitParticles;
    public bool onlyUpdateScore;

    private bool physicsPaused;

    private void Start()
    {
        // With onlyUpdateScore set, the zoom-in event is ignored, so it never pays early or
        // destroys this message.
        if (!onlyUpdateScore)
        {
            Messenger.AddListener("FinalBounceEffectZoomIn", OnFinalBounceEffectZoomIn);
        }

        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener("FinalBounceEffectZoomIn", OnFinalBounceEffectZoomIn);
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    // Internal Methods
    public void OnPausePhysics(bool pause)
    {
        // This freezes both movement loops, but the timeInCenter wait between them still runs.
        physicsPaused = pause;
    }

    public void ShowMessage(TileToBooster manager, SpecialShotsMessageConfig config, Booster booster, int points)
    {
        tileToBoosterManager = manager;
        this.config = config;
        this.booster = booster;
        pointsEarned = points;

        myTransform = transform;
        cameraTransform = Camera.main.transform;
        // Assigning parent keeps the world position, so startLocalPos is camera-relative and the
        // message follows the camera from here on.
        myTransform.parent = cameraTransform;
        startLocalPos = myTransform.localPosition;
        myTransform.localScale = Vector3.zero;

        // If the offset position would be near the top of the screen, shift the message the other way
        if (Camera.main.ScreenToViewportPoint(Camera.main.WorldToScreenPoint(transform.position + safeOffset)).y >= 0.8f)
            endLocalPos = transform.localPosition - safeOffset;
        else
            endLocalPos = transform.localPosition + safeOffset;

        StartCoroutine(ScaleAndCenter());

        if(SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.specialShot); 
    }

    // Scale up and move to center
    private IEnumerator ScaleAndCenter()
    {
        float accum = 0;
        float progress = 0;

        // Detached so the hit particles stay where the hit happened and outlive this object.
        if (hitParticles != null) hitParticles.transform.SetParent(null);

        if (movingParticles != null)
        {
            movingParticles.Play();
            ParticleSystem.EmissionModule em = movingParticles.emission;
            em.enabled = true;
            em = movingParticlesHead.emission;
            em.enabled = true;
        }

        float distance = Vector3.Distance(endLocalPos, startLocalPos);
        // A distance of 2 at effectSpeed 4 takes 0.5 s. A zero distance skips the loop.
        float effectTime = distance / config.effectSpeed;
        bool alreadyPlayed = false;

        while (accum < effectTime)
        {
            // Paused frames do not advance accum, so timing resumes where it stopped.
            if (physicsPaused) yield return null;
            else
            {
                accum += Time.deltaTime;
                progress = accum / effectTime;

                myTransform.localPosition = Vector3.Lerp(startLocalPos, endLocalPos, config.moveCurve.Evaluate(Mathf.Clamp01(progress)));
                myTransform.localScale = Vector3.Lerp(Vector3.zero, config.vectorAllOne * config.scaleFactor, config.scaleCurve.Evaluate(Mathf.Clamp01(progress)));

                // Plays once, at 80% of the travel.
                if (!alreadyPlayed && progress >= 0.8f)
                {
                    if (signAnimator != null) signAnimator.Play("Show");
                    alreadyPlayed = true;
                }
                yield return null;
            }
        }

        // Snaps to the exact end values, since the last frame's progress rarely lands on 1.
        myTransform.localPosition = endLocalPos;
        myTransform.localScale = config.vectorAllOne * config.scaleFactor;

        // Points are paid on arrival. The flag stops OnFinalBounceEffectZoomIn from paying them
        // again.
        GameController.instance.scoreManager.AddScore(pointsEarned);
        pointsGivenAlready = true;

        if (movingParticles != null)
        {
            ParticleSystem.EmissionModule em = movingParticles.emission;
            em.enabled = false;
            em = movingParticlesHead.emission;
            em.enabled = false;
        }

        if (arriveToSafeOffsetParticles != null)
        {
            arriveToSafeOffsetParticles.Play();
        }

        // Wait to get to previous projection position
        yield return new WaitForSeconds(config.timeInCenter);

        accum = 0;
        progress = 0;
        startLocalPos = myTransform.localPosition;

        // Get destination position for projection after wait
        Ball ballToConvert = tileToBoosterManager.GetBoosterCandidate(0, false, true);
        // With no candidate, endLocalPos stays equal to the current position, so the distance is
        // 0, the loop below is skipped and no ball is converted.
        if (ballToConvert != null)
            endLocalPos = cameraTransform.InverseTransformPoint(ballToConvert.transform.position);

        bool alreadyAdded = false;
        bool emissionEnabled = false;
        float maxYNormalizedTime = 0.3f;
        float y = 0;
        float extraBallYOffset = 0.35f;

        distance = Vector3.Distance(endLocalPos, startLocalPos);
        Vector3 difference = endLocalPos - startLocalPos;
        // The return is 1.5 times faster and capped at 0.6 s. A distance of 3 at effectSpeed 2
        // would take 1 s, so it takes 0.6 s.
        effectTime = Mathf.Min(0.6f, distance / (config.effectSpeed * 1.5f));

        while (accum < effectTime)
        {
            if (physicsPaused) yield return null;
            else
            {
                accum += Time.deltaTime;
                progress = accum / effectTime;

                if (ballToConvert != null)
                {
                    // closeMoveCurve is read unclamped, so on the last frame progress may be past
                    // 1.
                    Vector3 newPosition = startLocalPos + difference * config.closeMoveCurve.Evaluate(progress);
                    if (progress <= maxYNormalizedTime)
                    {
                        // The first 30% of the time dips y by up to extraBallYOffset along
                        // moveCurve; at progress 0.15 the curve is read at 0.5.
                        y = startLocalPos.y - config.moveCurve.Evaluate(progress / maxYNormalizedTime) * extraBallYOffset;
                    }
                    else
                    {
                        // The rest rises from the dipped height to the target y, remapped to 0..1;
                        // progress 0.65 reads the curve at 0.5.
                        y = (startLocalPos.y - extraBallYOffset) + (difference.y + extraBallYOffset) * config.closeMoveCurve.Evaluate((progress - maxYNormalizedTime) / (1 - maxYNormalizedTime));
                    }
                    myTransform.localPosition = new Vector3(newPosition.x, y, newPosition.z);
                }

                
                myTransform.localScale = Vector3.Lerp(config.vectorAllOne * config.scaleFactor, Vector3.zero, config.closeScaleCurve.Evaluate(Mathf.Clamp01(progress)));

                // Give booster to closest ball
                if (progress >= 0.95f && !alreadyAdded)
                {
                    // Booster values not listed convert to a NORMAL ball.
                    BallType ballType = BallType.NORMAL;
                    switch(booster)
                    {
                        case Booster.doubleBall:
                            ballType = BallType.DOUBLE_BALL;
                            break;
                        case Booster.fireBall:
                            ballType = BallType.FIRE;
                            break;
                        case Booster.scoreMultBall:
                            ballType = BallType.SCORE_MULTIPLIER;
                            break;
                        case Booster.growingBall:
                            ballType = BallType.GROWING;
                            break;
                        case Booster.shockWaveBall:
                            ballType = BallType.SHOCKWAVE;
                            break;
                        case Booster.gummyBall:
                            ballType = BallType.GUMMY;
                            break;
                    }
                    tileToBoosterManager.ReplaceBall(ballToConvert, ballType, false, 0);
                    alreadyAdded = true;
                }
                
                // The trail and woosh restart once, at 10% of the return trip.
                if(!emissionEnabled && progress >= 0.1f && movingParticles != null)
                {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.boosterWoosh, 1.35f);
                    ParticleSystem.EmissionModule em = movingParticles.emission;
                    em.enabled = true;
                    em = movingParticlesHead.emission;
                    em.enabled = true;
                    emissionEnabled = true;
                }

                yield return null;
            }
        }

        if (movingParticles != null)
        {
            ParticleSystem.EmissionModule em = movingParticles.emission;
            em.enabled = false;
            em = movingParticlesHead.emission;
            em.enabled = false;
        }

        // Deletion
        myTransform.localPosition = endLocalPos;
        myTransform.localScale = Vector3.zero;
        Destroy(gameObject, 2f);
    }

    // Used to add the points if the zoom starts before the message has given them
    private void OnFinalBounceEffectZoomIn()
    {
        if (!pointsGivenAlready && pointsEarned != 0)
            GameController.instance.scoreManager.AddScore(pointsEarned, false);

        // Destroys the message at once, which also stops ScaleAndCenter, so a pending ball
        // conversion never happens.
        Destroy(gameObject);
    }
}
