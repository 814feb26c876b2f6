using UnityEngine;
using System.Collections.Generic;

public class RotationMovement : Movement
{
    public enum Direction
    {
        AntiClockwise,
        Clockwise
    }

    [Range(1, 60)]
    public int rpm = 45;
    public bool freezeElementRotation;
    public Direction direction;

    float _direction = 1;
    float _speed;
    Quaternion _localRotation;
    List<TransformResetter> _transformResetters;

    protected override void Start()
    {
        base.Start();

        _localRotation = _myTransform.localRotation;

        // Positive z Euler angles turn anticlockwise, so clockwise negates.
        if (direction == Direction.Clockwise)
            _direction = -1;

        // Degrees per second. rpm*360 is divided as integers, which is exact since 360/60 = 6; 45
        // rpm gives 270.
        _speed = rpm * 360 / 60;

        // Resetters are added only in transform mode.
        if(moveTransforms && freezeElementRotation)
        {
            _transformResetters = this.AddComponentsToRigidbodies<TransformResetter>();
        }
    }

    protected override void MovementUpdate()
    {
        if (_myTransform != null)
        {
            float rotationMovement = _direction * _speed * Time.deltaTime;
            Quaternion rotFrame = Quaternion.Euler(0, 0, rotationMovement);
            if (!moveTransforms)
            {
                if (!isRigidbodyCombinedMovement)
                {
                    // Absolute angle from _t, pivoting each body's original position around this
                    // object's world position. totalRotFrame is built before rotation is zeroed,
                    // so frozen bodies still orbit but keep their own orientation.
                    float rotation = _direction * _speed * _t;
                    Quaternion totalRotFrame = Quaternion.Euler(0, 0, rotation);
                    if (freezeElementRotation)
                        rotation = 0;
                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                        childAccumulatedRigidbodyMovements[i].MoveAndRotateRigidbodySimple((Vector2)(_myTransform.position + totalRotFrame * ((Vector3)childAccumulatedRigidbodyMovements[i].originalPosition - _myTransform.position)), childAccumulatedRigidbodyMovements[i].originalRotation + rotation, !freezeElementRotation);

					// _t advances after applying, so the first frame uses angle 0.
					_t += Time.deltaTime;
                }
                else
                {
                    if(childrenMovements != null && childrenMovements.Count > 1)
                    {
                        for(int i = 0; i < childrenMovements.Count; i++)
                        {
                            // Turns nested movements' origins by this frame's rotation so their
                            // own motion follows the spin.
                            childrenMovements[i].origin  = origin + rotFrame * (childrenMovements[i].origin - origin);
                        }
                    }

                    //If rotation is frozen, the position that the object will be depends just on hos the object is rotatating, the caculators will count this as the object will be
                    //in this place before it rotates, so rotationMovement must be 0 in this case
                    for (int i = 0; i < childAccumulatedRigidbodyMovements.Count; i++)
                    {
                        if (freezeElementRotation)
							rotationMovement = 0;
						
                        // Rotates the accumulated calculatedPosition by one frame's step, since
                        // combined motion is incremental.
                        childAccumulatedRigidbodyMovements[i].MoveByAccumulation(origin + rotFrame * (childAccumulatedRigidbodyMovements[i].calculatedPosition - origin), rotationMovement, MovementType.ROTATION);
                    }
                }
            }
            else
            {
                //Just applying the rotation as a new rotation without counting the last rotation, as this movement has a constante increment of rotation, RotatingMovement is slower and don't have constant increment
                _myTransform.localRotation = _localRotation * Quaternion.Euler(0, 0, _direction * _speed * _t);

                //Resets the rotation on childrens if it has a resetter component
                if (freezeElementRotation && _transformResetters != null)
                {
                    for (int i = 0; i < _transformResetters.Count; i++)
                    {
                        _transformResetters[i].ResetRotation();
                    }
                }

				_t += Time.deltaTime;
            }
        }
    }

    public override Quaternion GetRotation()
    {
        if (transform.parent)
        {
            return Application.isPlaying ? transform.parent.rotation * _localRotation : transform.parent.rotation * transform.localRotation;
        }
        return Application.isPlaying ? _localRotation : transform.localRotation;
    }

    /// <summary>
    /// For example, point (1,0,0), pivot zero and angle 90 give (0,1,0).
    /// </summary>
    public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, float angle)
    {
        return Quaternion.Euler(0, 0, angle) * (point - pivot) + pivot;
    }
}
