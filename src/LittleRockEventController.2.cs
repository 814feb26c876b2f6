using System.Collections;
using UnityEngine;

/// <summary>
/// Moves the indicator between pedestals, optionally lifting the first deactivable element of the
/// pedestal it leaves into palmTransform before jumping.
/// </summary>
public class LittleRockEventController : Event3DUserIndicator
{
    public Transform palmTransform;
    public float gemUpHeight = 5f;
    public float gemUpDuration = 1f;
    public float gemDownDuration = 1f;
    public float handStayTime = 1f;
    public Animator[] friends;
    public AnimationCurve gemUpCurve;
    public AnimationCurve gemDownCurve;
    public AnimationCurve gemIntensityCurve;
    public AudioClip collectGemAudioClip;
    
    private Animator _animator;
    private GameObject handGem;
    
    private void Start()
    {
        _animator = GetComponent<Animator>();
    }
    
    public override void StartAnimation(EventPedestal fromPedestal, EventPedestal toPedestal)
    {
        if (fromPedestal == null)
        {
            // When the scene starts, no reference to the previous pedestal is given, so no animation is performed
            transform.position = toPedestal.indicatorParent.position;
            transform.rotation = toPedestal.indicatorParent.rotation;
            eventScene.MoveIndicatorAnimationFinished(fromPedestal, toPedestal);
        }
        else
        {
            // Set indicator position to fromPedestal
            transform.position = fromPedestal.indicatorParent.position;
            transform.rotation = fromPedestal.indicatorParent.rotation;
            
            // GemTravel takes element 0 as the gem, so it must be visible before the pickup, and
            // the list must not be empty.
            fromPedestal.deactivableElements[0].SetActive(true);
            
            if (!toPedestal.reachable)
            {
                // if not reachable, just collect a gem
                StartCoroutine( ProgressionAnimation(fromPedestal, toPedestal, false));
                return;
            }
            // Start animation
            bool collectGem = toPedestal.number >= fromPedestal.number;
            
            // A gem is taken only when the target number is not below the current one; moving back
            // just jumps.
            StartCoroutine( ProgressionAnimation(fromPedestal, toPedestal, true, collectGem));
        }
    }

    public override void ResumeAnimation(EventPedestal fromPedestal, EventPedestal toPedestal)
    {
        if (toPedestal.reachable)
        {
            // Resuming never collects a gem; it only jumps.
            StartCoroutine(ProgressionAnimation(fromPedestal, toPedestal, true, false));   
        }
        else
        {
            // if not reachable, nothing to do here
            eventScene.MoveIndicatorAnimationFinished(fromPedestal, toPedestal);
        }
    }
    
    IEnumerator ProgressionAnimation(EventPedestal fromPedestal, EventPedestal toPedestal, bool jump = true, bool collectGem = true)
    {
        if (collectGem)
        {
            yield return new WaitForSeconds(0.5f);
            
            // Play animation
            _animator.SetTrigger("TakeGem");

            yield return StartCoroutine( GemTravel(fromPedestal, toPedestal));

            yield return new WaitForSeconds(handStayTime);

            // Hand animation OUT
            _animator.CrossFade("Take_Gem_Out" , .2f);

            yield return new WaitForSeconds(0.5f);
        }
        
        if (jump)
        {
            yield return new WaitForSeconds(0.5f);
            
            yield return StartCoroutine(Jump(fromPedestal, toPedestal));
            yield return new WaitForSeconds(1f);
        }
        
        eventScene.MoveIndicatorAnimationFinished(fromPedestal, toPedestal);
    }

    IEnumerator GemTravel(EventPedestal fromPedestal, EventPedestal toPedestal)
    {
        yield return new WaitForSeconds(0.85f);
        
        // Play collect gem sound
        if (collectGemAudioClip != null)
        {
            SoundManager.Instance.PlayOneShot(collectGemAudioClip);
        }
        
        // Grab gem
        handGem = fromPedestal.deactivableElements[0];
        // Removing it makes the next gem element 0 for the following visit.
        fromPedestal.deactivableElements.Remove(handGem);
        
        // Enable gem animation
        handGem.GetComponent<Animator>().enabled = true;

        // Light Handling
        StartCoroutine( GemIntensity() );
        
        //Gem Up
        Vector3 initialPosition = handGem.transform.position;
        Vector3 finalPosition = handGem.transform.position + Vector3.up * gemUpHeight;
        float t = 0, duration = gemUpDuration;
        
        while (t < 1)
        {
            handGem.transform.position = Vector3.Lerp(initialPosition, finalPosition, gemUpCurve.Evaluate(t));
            t += Time.deltaTime / duration;
            yield return null;
        }
        
        //Gem Down
        initialPosition = handGem.transform.position;
        finalPosition = palmTransform.position;
        t = 0; duration = gemDownDuration;
        
        const float height = 0.5f;

        while (t < 1)
        {
            // Rebuilt every frame so the end point follows the palm while the hand animation moves
            // it.
            BezierCurve curve = new BezierCurve(null, initialPosition, initialPosition + Vector3.up * height, palmTransform.position + Vector3.right * height, palmTransform.position);
            // Depth is taken from the palm's z rather than from the curve.
            handGem.transform.position = (Vector3)curve.GetPoint(gemDownCurve.Evaluate(t)) + palmTransform.position.z * Vector3.forward;

            t += Time.deltaTime / duration;
            yield return null;
        }
        
        // Get to palm
        handGem.transform.position = palmTransform.position;
        
        // Keeps the world position, so the gem stays in place and then follows the palm.
        handGem.transform.SetParent(palmTransform, true);
    }

    IEnumerator Jump(EventPedestal fromPedestal, EventPedestal toPedestal)
    {
        _animator.SetTrigger("Jump");
        
        yield return new WaitForSeconds(.3f);

        Vector3 initialPosition = transform.position;
        Vector3 finalPosition = toPedestal.indicatorParent.position;


        // Only x and y count. A 6 unit gap gives factor 2, so 0.8 s and height 3.6. A 1.5 unit gap
        // falls to the minimums of 0.4 s and height 1.
        float distanceFactor = ((Vector2)(finalPosition - initialPosition)).magnitude / 3f;
        
        
        float t = 0, duration = Mathf.Max(0.4f, 0.4f * distanceFactor);
        float height = Mathf.Max(1f, 1.8f * distanceFactor);
        
        
        BezierCurve curve = new BezierCurve(null, initialPosition, initialPosition + Vector3.up * height, finalPosition + Vector3.up * height, finalPosition);

        
        Quaternion initialRotation = transform.rotation;
        Quaternion finalRotation = toPedestal.indicatorParent.rotation;
        
        
        while (t < 1)
        {
            // The held gem is hidden after 70% of the jump.
            if (t > 0.7f)
            {
                if (handGem != null && handGem.activeSelf)
                {
                    handGem.SetActive(false);   
                }
            }
            
            transform.rotation = Quaternion.Lerp(initialRotation, finalRotation, t);
            // Keeps the indicator's current z while it follows the curve.
            transform.position = (Vector3)curve.GetPoint(t) + transform.position.z * Vector3.forward;
            t += Time.deltaTime / duration;
            yield return null;
        }

        transform.position = finalPosition;
    }

    IEnumerator GemIntensity()
    {
        if (handGem == null)
            yield break;
        
        var t = 0f;
        // The effect lasts until the last key's time, so the curve needs at least one key.
        var duration = gemIntensityCurve.keys[gemIntensityCurve.keys.Length - 1].time;
        
        var renderer = handGem.GetComponentInChildren<Renderer>();
        // Intensity changes go to a material assigned to this renderer only.
        var tempMaterial = renderer.material;
        
        renderer.material = tempMaterial;
        
        while (t < duration)
        {
            tempMaterial.SetFloat("_matcapIntensity", gemIntensityCurve.Evaluate(t));
            tempMaterial.SetColor("_ambient", Color.Lerp(Color.gray, Color.white, gemIntensityCurve.Evaluate(t)));
            
            t += Time.deltaTime;
            
            yield return null;
        }
    }
}
