using UnityEngine;

public class SplineMovement : Movement
{
    public SplineBase spline;
    public SplineBase.EndPoint direction;
    public float period = 1;
    [Range(-1, 1)]
    public float startOffset;
    public float timeToStop;
    [Range(0, 1)]
    public float smoothness;
    public float startDelay;

    public bool pointForward;

    float normalizedTime;
    float normalizedPos;
    float periodInverse;

    int i = 1;

    protected override void Start()
    {
        base.Start();

        _origin = _myTransform.position;
        // period must be non-zero.
        periodInverse = 1.0f / period;

        if (direction == SplineBase.EndPoint.GREEN ? startOffset <= -1 : startOffset >= 1)
            i += direction == SplineBase.EndPoint.GREEN ? 1 : -1;
        Wait(startDelay);
    }

    protected override void MovementUpdate()
    {
		float deltaTime = Time.deltaTime;
        if (spline != null)
        {
            // The pause is checked before positioning, so the pose is not reapplied while waiting.
            if (_timeToWait != 0f)
            {
                if (_timeWaited > _timeToWait)
                {
                    _timeToWait = 0f;
                    _isMoving = true;
                }
                else
                {
                    _timeWaited += deltaTime;
                    return;
                }
            }

            // Phase 0.5 starts mid-spline. startOffset 1 starts at 0, and -1 starts at 1.
            normalizedTime = ((_t * periodInverse) + 0.5f - startOffset * 0.5f);

            //using this instead of mathf.lerp bc mathf.lerp accepts only values between 0 and 1
            normalizedPos = GetNormalizedPos(normalizedTime);

            if (_myTransform != null)
            {
                if (!moveTransforms)
                {
                    // Absolute spline point. Each body keeps its original offset from _origin.
                    Vector3 movPos = spline.PositionAtDistance(normalizedPos * spline.Length);
                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                        childAccumulatedRigidbodyMovements[i].MoveAndRotateRigidbodySimple(movPos + (Vector3)childAccumulatedRigidbodyMovements[i].originalPosition - _origin, 0);
                }
                else
                {
                    _myTransform.position = spline.PositionAtDistance(normalizedPos * spline.Length);
                    if (pointForward)
                    {
                        // Heading comes from a point 1% of the length away, on the side set by
                        // direction. LookRotation needs a non-zero vector.
                        Vector3 pos = _myTransform.position - spline.PositionAtDistance((normalizedPos * spline.Length) + (spline.Length / 100f) * (direction == SplineBase.EndPoint.GREEN ? -1 : 1));
                        if (pos != Vector3.zero)
                        {
                            _myTransform.rotation = Quaternion.LookRotation(pos);
                        }
                    }
                }
            }


            if ((direction == SplineBase.EndPoint.GREEN ? normalizedTime > i : normalizedTime < i - 1) && _isMoving)
            {
                i += direction == SplineBase.EndPoint.GREEN ? 1 : -1;
                Wait(timeToStop);
            }
            else if (_isMoving)
            {
                if (direction == SplineBase.EndPoint.GREEN)
                {
                    _t += deltaTime;
                }
                else
                {
                    // Any direction other than GREEN runs the phase backwards.
                    _t -= deltaTime;
                }
            }
        }
    }

    public float GetNormalizedPos(float normalizedTime)
    {
        if (!spline.closed)
        {
            float pingPongMovement = Mathf.PingPong(normalizedTime, 1);
            // This sine takes the raw phase; being periodic, it matches PingPong: 0 at phase 0, 1
            // at 1, 0 at 2.
            float sinMovement = (Mathf.Sin((normalizedTime - 0.5f) * Mathf.PI) / 2 + 0.5f);
            return Mathf.Lerp(pingPongMovement, sinMovement, smoothness);
        }
        else
        {
            // Closed splines wrap, so the object loops instead of returning.
            float mod = Mathf.Repeat(normalizedTime, 1);
            return mod;
        }
    }

    public override Quaternion GetRotation()
    {
        return Quaternion.identity;
    }
}
