using UnityEngine;

public class LinearMovement : Movement
{
    [Range(0, 360)]
    public int angle;
    [Range(-1, 1)]
    public float offset;
    [Range(-1, 1)]
    public float startOffset;
    public float timeToStop;
    [Range(0, 1)]
    public float smoothness;
    public bool reverseStartingDirection;
    public float startDelay;
    public float distance = 1;
    public float period = 1;
    public bool pingPong = true;
    Quaternion _localRotation;

    int i = 1;
    float _lastSentT;

    Vector3 _angleCalculationTransforms;
    Vector3 _angleCalculationRigidbodies;
    float _directionAndOffsetCalculation;
    float _parentLossyScale;

    protected override void Start()
    {
        base.Start();
        _localRotation = _myTransform.localRotation;
        _origin = _myTransform.localPosition;
        // i is the next whole value of normalizedTime where a timeToStop pause begins. A
        // startOffset of -1 starts the phase on the end at 1, so the first pause moves to 2.
        if (startOffset <= -1)
            i++;
        Wait(startDelay);

        // Half of distance along angle, turned clockwise from local up, so normalizedPos ±1 gives
        // ±distance/2. For example, angle 90 and distance 4 give (2,0,0).
        _angleCalculationTransforms = (_localRotation * Quaternion.Euler(0, 0, -angle) * Vector3.up) * distance / 2f;
        // World-space copy for rigidbodies, which are placed in world coordinates.
        _angleCalculationRigidbodies = (_myTransform.rotation * Quaternion.Euler(0, 0, -angle) * Vector3.up) * distance / 2f;
        // Phase in cycles. 0.5 puts PingPong at its midpoint, so the object starts centred and
        // moving toward +1. Reversing adds 1, which starts it on PingPong's falling half.
        // startOffset 1 starts at 0 (the -1 end), and -1 starts at 1 (the +1 end).
        _directionAndOffsetCalculation = (reverseStartingDirection ? 1.5f : 0.5f) - startOffset / 2f;
        _parentLossyScale = _myTransform.parent.lossyScale.x;
    }

    protected override void MovementUpdate()
    {
        float normalizedTime = ((_t / period) + _directionAndOffsetCalculation);

        //using this instead of mathf.lerp bc mathf.lerp accepts only values between 0 and 1
        float normalizedPos = GetNormalizedPos(normalizedTime);

        if (_myTransform != null)
        {
            if (!moveTransforms)
            {
                if (!isRigidbodyCombinedMovement)
                {
                    Vector3 movPos = _angleCalculationRigidbodies * normalizedPos * _parentLossyScale;
                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                        childAccumulatedRigidbodyMovements[i].MoveAndRotateRigidbodySimple((Vector3)childAccumulatedRigidbodyMovements[i].originalPosition + movPos, 0);
                }
                else
                {
                    float oldNormalizedPos;
                    Vector2 sumResult;
                    // Combined bodies sum several movements, so only the change since the last sent
                    // pose is sent.
                    // The first frame sends the full position from _origin.
                    if (_t > 0)
                    {
                        oldNormalizedPos = GetNormalizedPos((_lastSentT / period) + _directionAndOffsetCalculation);
                        sumResult = (Vector3)(_angleCalculationRigidbodies * normalizedPos * _parentLossyScale - _angleCalculationRigidbodies * oldNormalizedPos * _parentLossyScale);
                    }
                    else
                    {
                        sumResult = (Vector3)_origin + _angleCalculationRigidbodies * normalizedPos * _parentLossyScale;
                    }

                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                        childAccumulatedRigidbodyMovements[i].MoveByAccumulation(sumResult, 0, MovementType.LINEAR);
                    _lastSentT = _t;
                }
            }
            else
            {
                _myTransform.localPosition = _origin + _angleCalculationTransforms * normalizedPos;
            }
        }

        // The pose is applied before this check, so it is held while waiting.
        if (_timeToWait != 0)
        {
            if (_timeWaited > _timeToWait)
            {
                _timeToWait = 0;
                _isMoving = true;
            }
            else
            {
                _timeWaited += Time.deltaTime;
                return;
            }
        }

        // Whole phase values are the ends of the line, so a pause starts at each end.
        if (normalizedTime > i && _isMoving)
        {
            i++;
            Wait(timeToStop);
        }
        else if (_isMoving)
        {
            _t += Time.deltaTime;
        }
    }

    /// <summary>
    /// Returns -1..1 plus offset. Smoothness 0 is linear and 1 is sine easing. At phase 0.25,
    /// linear gives -0.5 and sine gives -0.71.
    /// </summary>
    public float GetNormalizedPos(float normalizedTime)
    {
        float pingPongMovement = ((pingPong ? Mathf.PingPong(normalizedTime, 1) : Mathf.Repeat(normalizedTime, 1)) * 2 - 1 + offset);
        float sinMovement = (Mathf.Sin(((pingPong ? Mathf.PingPong(normalizedTime, 1) : Mathf.Repeat(normalizedTime, 1)) - 0.5f) * Mathf.PI) + 1 - 1 + offset);
        return Mathf.Lerp(pingPongMovement, sinMovement, smoothness);
    }

    public Vector3 GetOrigin()
    {
        Transform current = transform;
        // _origin is set only in Start, so outside play mode the current local position is used.
        Vector3 origin = Application.isPlaying ? _origin : current.localPosition;
        while (current.parent)
        {
            // Applies parent rotation and position only; scale is not applied.
            origin = current.parent.localRotation * origin + current.parent.localPosition;
            current = current.parent;
        }
        return origin;
    }

    public override Quaternion GetRotation()
    {
        if (transform.parent)
        {
            return Application.isPlaying ? transform.parent.rotation * _localRotation : transform.parent.rotation * transform.localRotation;
        }
        return Application.isPlaying ? _localRotation : transform.localRotation;
    }
}
