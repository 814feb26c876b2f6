/*
 * Responds to a ball hit as an unbreakable, scoreless barrier. It passes the hit to an optional
 * snowflake wave and the base class, and turns toward the ball. Then it restarts a timed shader
 * animation driven by three curves.
 */
using UnityEngine;
using System.Collections;

public class ForceField : NoScoreUnbreakableObject
{
    public Renderer forceFieldRenderer;

    public AnimationCurve waveOffsetCurve;
    public AnimationCurve waveAlphaCurve;
    public AnimationCurve illuminationCurve;

    public float animationDuration;

    public SnowflakeWaveEffect snowWave;

    private Material _material;
    private Transform myTransform;

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        // The transform is cached lazily on the first hit.
        if (myTransform == null)
        {
            myTransform = transform;
        }

        if (snowWave != null)
        {
            snowWave.GetHit(ball);
        }

        base.Hit(ball, contactPoint, incomingVelocity);

		if (ball != null)
		{
			Vector3 ballPosition = ball.transform.position;
	        Vector3 forcefieldPosition = myTransform.position;
			// Matching z keeps the look direction in the XY plane, so with -forward as up the
			// field only turns within the 2D view.
			forcefieldPosition.z = ballPosition.z;
			myTransform.rotation = Quaternion.LookRotation(ballPosition - forcefieldPosition, -Vector3.forward);
		}

        // Stops any running animation, so every hit restarts it from the beginning.
        StopAllCoroutines();
        StartCoroutine(Animate());
    }

    private IEnumerator Animate()
    {
        float time = 0;
        while (time <= animationDuration)
        {
            // Time advances after the yield, so the first values are written one frame after the
            // hit; Clamp01 makes the last pass use exactly 1.
            yield return null;
            time += Time.deltaTime;

            float normalizedTime = Mathf.Clamp01(time / animationDuration);

            if (_material == null)
            {
                // The material is fetched on first use and kept, so the same instance is reused by
                // every later animation.
                _material = forceFieldRenderer.material;
            }

            _material.SetTextureOffset("_MainTex", new Vector2(0, waveOffsetCurve.Evaluate(normalizedTime)));
            _material.SetFloat("_WaveAlpha", waveAlphaCurve.Evaluate(normalizedTime));
            _material.SetFloat("_FillAlpha", illuminationCurve.Evaluate(normalizedTime));
        }
    }
}
