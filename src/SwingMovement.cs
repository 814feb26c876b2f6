using UnityEngine;
using System.Collections.Generic;

public class SwingMovement : Movement
{
    [Range(0, 360)]
    public int angle = 120;
    public bool freezeElementRotation;
    [Range(-1, 1)]
    public float offset;
    [Range(-1, 1)]
    public float startOffset;
    public float timeToStop;
    [Range(0, 1)]
    public float smoothness;
    public float startDelay;
    public float period = 1;
    public bool repeat;
    public bool clockwiseIfRepeat = true;

    Quaternion _localRotation = Quaternion.identity;

    float _angle;
    int i = 1;
    float _lastSentT;

    float _offsetCalculation;
    float _angleOffsetCalculation;

    List<TransformResetter> _transformResetters;

    protected override void Start()
    {
        base.Start();
        _localRotation = _myTransform.localRotation;
        _angle = angle;
        // i is the next whole phase value where a pause begins. A negative startOffset starts the
        // phase above 0.5, so the first pause moves to 2.
        if (startOffset < 0)
            i++;
        Wait(startDelay);

        // 0.5 starts mid-swing. startOffset 1 starts at 0, and -1 starts at 1.
        _offsetCalculation = 0.5f - startOffset / 2;
        // offset shifts the whole arc by angle*offset/2; angle 120 with offset 0.5 gives 30°.
        _angleOffsetCalculation = (_angle * offset / 2f);

        if (moveTransforms && freezeElementRotation)
        {
            // Resetters are added only in transform mode.
            _transformResetters = this.AddComponentsToRigidbodies<TransformResetter>();
        }
    }

    protected override void MovementUpdate()
    {
        // The pause is checked first, so the pose is not reapplied while waiting.
        if (_timeToWait != 0f)
        {
            if (_timeWaited > _timeToWait)
            {
                _timeToWait = 0f;
                _isMoving = true;
            }
            else
            {
                _timeWaited += Time.deltaTime;
                return;
            }
        }

        float normalizedTime = ((_t / period) + _offsetCalculation);
        float normalizedPos = GetNormalizedPos(normalizedTime);

        if (_myTransform != null)
        {
            if (!moveTransforms)
            {
                // Swing angle: normalizedPos ±1 gives ∓angle/2, minus the offset shift. Angle 120
                // swings between -60° and 60°.
                float newRot = -_angle * normalizedPos / 2f - +_angleOffsetCalculation;
                Quaternion rotFrame = Quaternion.Euler(0, 0, newRot);
                if (!isRigidbodyCombinedMovement)
                {
                    // Zeroed after rotFrame is built, so frozen bodies still move along the arc
                    // but keep their orientation.
                    if (freezeElementRotation)
                        newRot = 0;
                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                        childAccumulatedRigidbodyMovements[i].MoveAndRotateRigidbodySimple(_myTransform.position + rotFrame * ((Vector3)childAccumulatedRigidbodyMovements[i].originalPosition - _myTransform.position), childAccumulatedRigidbodyMovements[i].originalRotation + newRot, !freezeElementRotation);
                }
                else
                {
                    // Combined bodies sum several movements, so only the change since the last sent
                    // pose is sent.
                    float oldNormalizedTime = ((_lastSentT / period) + _offsetCalculation);
                    float oldNormalizedPos = GetNormalizedPos(oldNormalizedTime);
                    Vector2 oldMovPos;
                    float oldRotation;
                    // On the first frame the previous pose is the original one, so the full
                    // displacement is sent.
                    if (_t > 0)
                    {
                        oldRotation = -_angle * oldNormalizedPos / 2f - +_angleOffsetCalculation;
                    }
                    else
                    {
                        oldRotation = 0;
                    }

                    Quaternion totalRotFrame = Quaternion.Euler(0, 0, oldRotation);
                    float diffRotation = newRot - oldRotation;

                    //If rotation is frozen, the position that the object will be depends just on hos the object is rotatating, the caculators will count this as the object will be
                    //in this place before it rotates, so rotationMovement must be 0 in this case
                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                    {
                        if (_t > 0)
                        {
                            oldMovPos = _myTransform.position + totalRotFrame * ((Vector3)childAccumulatedRigidbodyMovements[i].originalPosition - _myTransform.position);
                        }
                        else
                        {
                            oldMovPos = childAccumulatedRigidbodyMovements[i].originalPosition;
                        }
                        
                        Vector2 sumMovPos = (Vector2)(_myTransform.position + rotFrame * ((Vector3)childAccumulatedRigidbodyMovements[i].originalPosition - _myTransform.position)) - oldMovPos;

                        // Frozen bodies receive no rotation change.
                        if (freezeElementRotation)
                            diffRotation = 0;
                        childAccumulatedRigidbodyMovements[i].MoveByAccumulation(sumMovPos, diffRotation, MovementType.SWING);
                    }
                    _lastSentT = _t;
                }
            }
            else
            {
                // Same angle as newRot, applied over the rest rotation.
                _myTransform.localRotation = _localRotation * Quaternion.Euler(0, 0, -_angle * GetNormalizedPos(normalizedTime) / 2f - _angle * offset / 2f);

                //Resets the rotation on childrens if it has a resetter component
                if (freezeElementRotation && _transformResetters != null)
                {
                    for (int i = 0; i < _transformResetters.Count; i++)
                    {
                        _transformResetters[i].ResetRotation();
                    }
                }
            }
        }

        // Whole phase values are the swing's ends, where timeToStop pauses begin.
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

    public float GetNormalizedPos(float normalizedTime)
    {
        float pingPongMovement, sinMovement;

        if (repeat)
        {
            // repeat runs a sawtooth from -1 to 1, then jumps back. clockwiseIfRepeat negates only
            // the sine term, so its effect grows with smoothness.
            pingPongMovement = (Mathf.Repeat(normalizedTime, 1) * 2 - 1);
            sinMovement = (Mathf.Sin((Mathf.Repeat(normalizedTime, 1) - 0.5f) * Mathf.PI) + 1 - 1) * (clockwiseIfRepeat ? 1 : -1);
        }
        else
        {
            pingPongMovement = (Mathf.PingPong(normalizedTime, 1) * 2 - 1);
            // The sine takes the raw phase; being periodic, it matches PingPong's ends: -1 at 0, 1
            // at 1, -1 at 2.
            sinMovement = (Mathf.Sin((normalizedTime - 0.5f) * Mathf.PI) + 1 - 1);
        }
        return Mathf.Lerp(pingPongMovement, sinMovement, smoothness);
    }

    public override Quaternion GetRotation()
    {
        if (transform.parent)
        {
            // In play mode, removes the rest rotation and the starting swing angle from the
            // current rotation. Outside play mode it returns identity.
            return Application.isPlaying ? transform.localRotation * Quaternion.Inverse(_localRotation * Quaternion.Euler(0, 0, _angle / 2 * startOffset - _angle * offset / 2)) * transform.parent.rotation : Quaternion.identity;
        }
        return Application.isPlaying ? transform.localRotation * Quaternion.Inverse(_localRotation * Quaternion.Euler(0, 0, _angle / 2 * startOffset - _angle * offset / 2)) : Quaternion.identity;

    }
}
