using UnityEngine;

/// <summary>
/// Coats its target with honey once the drop falls to the target's height, then removes itself.
/// </summary>
public class HoneyDrop : MonoBehaviour {
    Transform _transform;
    Transform _target;

    // Use this for initialization
    void Awake () {
        _transform = transform;
    }

    void Start()
    {
        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    void OnDestroy()
    {
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    public void OnPausePhysics(bool pause)
    {
        // Kinematic while paused so gravity stops moving the drop.
        GetComponent<Rigidbody2D>().isKinematic = pause;
    }

    public void SetTarget(Transform target) {
        _target = target;
    }
	
	// Update is called once per frame
	void Update () {
		// Si hemos llegado a la posición del target, lo desactivamos
        if (_target != null)
        {
            // Only height is compared, so the drop's x position is ignored.
            if (_transform.position.y <= _target.position.y)
            {
                // The target must carry a CollisionableObject.
                CollisionableObject collisionableObject = _target.GetComponent<CollisionableObject>();
                collisionableObject.Cover(CoverType.HONEY, true, true);
                collisionableObject.isGoingToBeCoveredByHoney = false;

                DestroyImmediate(gameObject);
            }
        }
	}
}
