/*
 * Drives a snowflake's floating animation and its one-time light-up. Start plays either the normal
 * or the mirrored floating clip. GetHit fires the activation trigger and starts a coroutine that
 * notifies GameController and its win sequence, then ramps the material's "_Light" from 0 to 1
 * over illuminateTime. A shockwave coroutine can scroll a sphere's texture and fade its alpha
 * along two curves, and OnDestroy destroys the material instances these coroutines take.
 */
using UnityEngine;
using System.Collections;

public class SnowflakeWaveEffect : MonoBehaviour
{
    public const int SNOWFLAKE_NUMBER = 5;

    [Range(0.1f, 2)]
    public float illuminateTime = 0.8f;
    [Range(0.1f, 2)]
    public float waveTime = 0.8f;

    public AnimationCurve offsetCurve;
    public AnimationCurve alphaCurve;

    public Renderer sphereRenderer;
    Material myMaterial;
    Material childMaterial;
    Transform myTransform;
    Transform waveSphereTransform;
    Animator _animator;
    
    public bool animMirror = false;
    bool illuminated = false;
    void Reset()
    {
        illuminateTime = 0.8f;
    }

    void Start()
    {
        _animator = GetComponent<Animator>();
        if (animMirror)
        {
            _animator.Play("SmallSnowflakesFloatingMirror");
        }
        else
        {
            _animator.Play("SmallSnowflakesFloating");
        }
    }

    public void GetHit(Ball ball)
    {
        // myTransform is cached on first use here, and the shockwave coroutine reads it.
        if (myTransform == null)
            myTransform = transform;
        // The illuminated flag makes the trigger, the notifications and the fade run only once per
        // object.
        if (!illuminated)
        {
            illuminated = true;
            _animator.SetTrigger("SmallSnowflakeActivated");
            StartCoroutine(Illuminate());
        }
    }

    IEnumerator Illuminate()
    {

        GameController.instance.OnAllSnowFlakeLighted();
        GameController.instance.gameWinSequence.OnAllSnowFlakeLighted();

        myMaterial = GetComponent<Renderer>().material;

        float accum = 0;
        // Time is added before sampling, so the first frame is already above 0. The SetFloat after
        // the loop sets exactly 1.
        while (accum < illuminateTime)
        {
            accum += Time.deltaTime;
            myMaterial.SetFloat("_Light", Mathf.Lerp(0, 1, accum / illuminateTime));
            yield return null;
        }
        myMaterial.SetFloat("_Light", 1f);
    }

    IEnumerator PlayShockwaveEffect(Ball ball)
    {
        if (childMaterial == null && sphereRenderer != null)
        {
            waveSphereTransform = sphereRenderer.transform;
            childMaterial = sphereRenderer.material;
        }

        if (childMaterial != null)
        {

            Vector3 ballPosition = ball.transform.position;
            Vector3 myPosition = myTransform.position;
            // Matching z keeps depth out of the look direction, so the sphere turns to face the
            // ball within the plane.
            myPosition.z = ballPosition.z;


            waveSphereTransform.rotation = Quaternion.LookRotation(ballPosition - myPosition, Vector3.forward);

            float accum = 0;
            float progress = 0;

            while (accum <= waveTime)
            {
                accum += Time.deltaTime;
                progress = accum / waveTime;


                childMaterial.SetTextureOffset("_MainTex", new Vector2(0, offsetCurve.Evaluate(progress)));
                // The alpha curve's 0..1 output maps to 0..10, so 0.5 gives a "_WaveAlpha" of 5.
                childMaterial.SetFloat("_WaveAlpha", Mathf.Lerp(0, 10, alphaCurve.Evaluate(progress)));
                yield return null;
            }

        }

    }

    void OnDestroy()
    {
        if (myMaterial != null) Destroy(myMaterial);
        if (childMaterial != null) Destroy(childMaterial);
    }




}
