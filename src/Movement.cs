using UnityEngine;
using System.Collections.Generic;

public abstract class Movement : MonoBehaviour
{
    public Vector3 originalPosition { get; private set; }

    [Tooltip("By default the script moves the rigidbodies directly for better performance, if this is check then move transforms")]
    public bool moveTransforms;

    protected Transform _myTransform;
    protected float _t;
    protected float _timeWaited;
    protected float _timeToWait;
    protected List<AccumulatedRigidbodyMovement> _accumulatedRigidbodyMovements;

    /// <summary>
    /// Filled on first use, or again when empty, with each child body's world position at that
    /// moment.
    /// </summary>
    protected Dictionary<Rigidbody2D, Vector3> childRigidbodies
    {
        get
        {
            if (_rigidbodiesDict == null || _rigidbodiesDict.Count == 0)
            {
                Rigidbody2D[] rigidbodies = GetComponentsInChildren<Rigidbody2D>();
                for (int i = 0; i < rigidbodies.Length; i++)
                    _rigidbodiesDict[rigidbodies[i]] = rigidbodies[i].transform.position;
            }
            return _rigidbodiesDict;
        }
    }

    protected bool _isMoving = true;
    private Dictionary<Rigidbody2D, Vector3> _rigidbodiesDict = new Dictionary<Rigidbody2D, Vector3>();

    protected List<AccumulatedRigidbodyMovement> childAccumulatedRigidbodyMovements
    {
        get
        {
            // Rebuilt whenever empty. GetComponentsInChildren also searches this object.
            if (_accumulatedRigidbodyMovements == null || _accumulatedRigidbodyMovements.Count == 0)
                _accumulatedRigidbodyMovements = new List<AccumulatedRigidbodyMovement>(GetComponentsInChildren<AccumulatedRigidbodyMovement>());
            return _accumulatedRigidbodyMovements;
        }
    }

    protected List<Movement> childrenMovements;
    protected bool isRigidbodyCombinedMovement;

    public Vector3 origin
    {
        get { return _origin; }
        set { _origin = value; }
    }
    protected Vector3 _origin;

    protected virtual void Start()
    {
        _myTransform = transform;
        originalPosition = _myTransform.position;
        origin = _myTransform.position;

        if (!moveTransforms)
        {
            Rigidbody2D[] rigidbodies = GetComponentsInChildren<Rigidbody2D>();
            // Falls back to moving transforms when there are no child rigidbodies, in these game
            // modes, or when a WindowObject exists.
            if (rigidbodies == null || rigidbodies.Length <= 0 || (GameController.instance != null && (GameController.instance.GetComponent<GameModeHoney>() != null || GameController.instance.GetComponent<GameModeFightTheFreezing>() != null || GameController.instance.GetComponentInChildren<WindowObject>() != null)))
            {
                moveTransforms = true;
            }
            else
            {
                //Compare movements to check if they will combine 
                childrenMovements = new List<Movement>(GetComponentsInChildren<Movement>());
                childrenMovements.Remove(this); // removes itself
                // z is stepped back after RemoveAt so the element shifted into slot z is not
                // skipped.
                for (int z = 0; z < childrenMovements.Count; z++) // removes the ones that wont be applied, that can be removed because enabled is false or the movement is transform movement, not rigidbody
                {
                    if (!childrenMovements[z].enabled || childrenMovements[z].moveTransforms)
                    {
                        childrenMovements.RemoveAt(z);
                        z--;
                    }
                }

                // GetComponentsInParent also returns this component, hence the Remove.
                List<Movement> parentsMovements = new List<Movement>(GetComponentsInParent<Movement>()); 
                parentsMovements.Remove(this); // removes itself
                for (int z = 0; z < parentsMovements.Count; z++) // removes the ones that wont be applied, that can be removed because enabled is false or the movement is transform movement, not rigidbody
                {
                    if (!parentsMovements[z].enabled || parentsMovements[z].moveTransforms)
                    {
                        parentsMovements.RemoveAt(z);
                        z--;
                    }
                }

                parentsMovements.AddRange(childrenMovements);
                // Combined when any other enabled rigidbody-driven movement sits above or below.
                // Each then sends per-frame deltas that the bodies sum.
                isRigidbodyCombinedMovement = parentsMovements.Count > 0;
                this.AddComponentsToRigidbodies<AccumulatedRigidbodyMovement>();
                // Registered only in rigidbody mode. OnDestroy removes it under the same
                // moveTransforms test, so the two must stay in step.
                Messenger.AddListener<CollisionableObject, CollisionableObject>("ObjectConverted", OnObjectConverted);
            }
        }

        // OnDestroy unsubscribes from whichever controller this same test picks.
        if(GameController.instance != null)
            GameController.instance.movementCallback += MovementUpdate;
        else if(MapController.instance != null)
            MapController.instance.movementCallback += MovementUpdate;
    }

    protected void OnDestroy()
    {
        if (GameController.instance != null)
            GameController.instance.movementCallback -= MovementUpdate;
        else if (MapController.instance != null)
            MapController.instance.movementCallback -= MovementUpdate;

        if (!moveTransforms)
        {
            Messenger.RemoveListener<CollisionableObject, CollisionableObject>("ObjectConverted", OnObjectConverted);
        }
    }

    /// <summary>
    /// Moves tracking to the replacement object, keeping its list slot and copying its state. Only
    /// an old component found in this list is swapped.
    /// </summary>
    public void OnObjectConverted(CollisionableObject oldCol, CollisionableObject newCol)
    {
        if (!moveTransforms)
        {
            if (oldCol == null || newCol == null)
                return;

            AccumulatedRigidbodyMovement accumRigMov = oldCol.GetComponent<AccumulatedRigidbodyMovement>();
            if (accumRigMov != null)
            {
                AccumulatedRigidbodyMovement newAM = newCol.gameObject.AddComponent<AccumulatedRigidbodyMovement>();
                if (childAccumulatedRigidbodyMovements.Contains(accumRigMov))
                {
                    childAccumulatedRigidbodyMovements[childAccumulatedRigidbodyMovements.IndexOf(accumRigMov)] = newAM;
                    newAM.CopyAllValuesFromOther(accumRigMov);
                }
            }
        }
    }

    protected abstract void MovementUpdate();

    public abstract Quaternion GetRotation();

    /// <summary>
    /// Zero leaves motion running. Otherwise motion stops until the subclass sees _timeWaited pass
    /// _timeToWait. A _timeToWait of 0 means not waiting.
    /// </summary>
    protected void Wait(float time)
    {
        if (time != 0f)
        {
            _timeWaited = 0f;
            _timeToWait = time;
            _isMoving = false;
        }
    }

    /// <summary>
    /// Only active kinematic bodies lacking T get one, and only the newly added components are
    /// returned.
    /// </summary>
    protected List<T> AddComponentsToRigidbodies<T>() where T : Component
    {
        Rigidbody2D[] rigidbodies = GetComponentsInChildren<Rigidbody2D>();
        List<T> components = new List<T>();
        for (int i = 0; i < rigidbodies.Length; i++)
        {
            if (rigidbodies[i].gameObject.activeSelf && rigidbodies[i].isKinematic && rigidbodies[i].GetComponent<T>() == null)
            {
                components.Add(rigidbodies[i].gameObject.AddComponent<T>());
            }
        }
        return components;
    }
}
