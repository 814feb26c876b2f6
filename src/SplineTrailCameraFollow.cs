/*
 * Moves the main trail's visible end along its spline as the camera travels. Initialize samples
 * the spline into zCurve, which maps world z on the path to distance along the spline, and records
 * the camera's start z. On each CameraDrag message, UpdateTrailPosition turns the camera's z
 * displacement into distanceInPath and a 0 to 1 trail position, which SplineTrailBranch also
 * reads. Start needs path to be set already, either from Initialize or from the serialized fields.
 */
using UnityEngine;

/// <summary>
/// Controls the movement of the trail tail along its spline based on the progress on a path
/// </summary>
[RequireComponent(typeof(SplineTrail))]
public class SplineTrailCameraFollow : MonoBehaviour 
{
    #region Public variables
    /// <summary>
    /// The distance of the path in which the camera starts following the spline
    /// </summary>
    public float startDistance;

    /// <summary>
    /// The distance of the path in which the camera stops to follow the spline
    /// </summary>
    public float endDistance;

    /// <summary>
    /// Offset of the world position of the node
    /// </summary>
    public float offset;

    [HideInInspector]
    public float distanceInPath; 
    #endregion

    #region Private variables
    // Serializing private variables to hide reset developer from triggering runtime recalculations
    /// <summary>
    /// Cached animation curve to compute camera z position in the path
    /// </summary>
    [SerializeField, HideInInspector]
    AnimationCurve zCurve;

    /// <summary>
    /// The z of the camera on the path at its initial position, it is used to set a starting point for the curve
    /// </summary>
    [SerializeField, HideInInspector]
    float pathCameraStartZ;

    /// <summary>
    /// The z of the camera on the path at its final position, it is used to set a ending point for the curve
    /// </summary>
    float pathCameraEndZ;

    /// <summary>
    /// Distance in the z axis of the camera over the path
    /// </summary>
    float pathCameraLengthZ;

    /// <summary>
    /// Distance in the z axis of the camera form its first position
    /// </summary>
    [SerializeField, HideInInspector]
    float cameraStartZ;

    /// <summary>
    /// Reference to the trail being moved
    /// </summary>
    [SerializeField, HideInInspector]
    SplineTrail splineTrail;

    /// <summary>
    /// Reference to the spline being followed
    /// </summary>
    [SerializeField, HideInInspector]
    SplineBase path;
    
    Camera mainCamera;
    Transform mainCameraTransform;
    float pathLengthInverse;
    public float zSampleFreq = 20f; 
        
    #endregion

    #region Public methods
    /// <summary>
    /// Initialize all the needed variables
    /// </summary>
    public void Initialize()
    {
        splineTrail = GetComponent<SplineTrail>();
        path = splineTrail.Spline;
        pathCameraStartZ = path.PositionAtDistancePrecise(startDistance).z;
        pathCameraEndZ = path.PositionAtDistancePrecise(endDistance).z;
        pathCameraLengthZ = Mathf.Abs(pathCameraEndZ - pathCameraStartZ);

        PopulatePosCurve();

        mainCamera = Camera.main;
        mainCameraTransform = mainCamera.transform;
        cameraStartZ = mainCameraTransform.position.z;
    }

	// Use this for initialization
	void Start()
    {
        if (gameObject.activeInHierarchy)
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
                mainCameraTransform = mainCamera.transform;
            }

            // The inverse length is cached so each update multiplies instead of dividing.
            pathLengthInverse = 1f / path.Length;

            // Attaches listener
            Messenger.AddListener("CameraDrag", UpdateTrailPosition);
        }
	}

    void OnDestroy()
    {
        Messenger.RemoveListener("CameraDrag", UpdateTrailPosition);
    }

    /// <summary>
    /// Update the position of the trail mased on the progress over the map
    /// </summary>
    public void UpdateTrailPosition()
    {
        if (zCurve != null && mainCamera != null)
        {
            // The camera's move away from its start z is added to the path's start z. For example,
            // path start z 50, camera start z 0 and camera now at 30 read zCurve at 80.
            distanceInPath = zCurve.Evaluate((pathCameraStartZ + mainCameraTransform.position.z - cameraStartZ));
            // Trail position is offset + distance / spline length. For example, distance 80 on a
            // spline of length 400 with offset 0 gives 0.2.
            if (splineTrail != null)
                splineTrail.Position = offset + distanceInPath * pathLengthInverse;    
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Populates the animation curve that represents length in the nodes route in from z world units to distance in the trail
    /// This will not trigger with asset generation
    /// </summary>
    private void PopulatePosCurve()
    {
        zCurve = new AnimationCurve();

        // Adds one key every zSampleFreq z units. For example, z length 95 and a step of 20 give 5
        // keys at 0, 20, 40, 60 and 80 past the start.
        int intervals = Mathf.FloorToInt(pathCameraLengthZ / zSampleFreq) + 1;

        // Distance is walked in whole units from startDistance and never goes back, so z must rise
        // along the path. Each key stores the first integer distance whose z reaches that key's z.
        int lastKeyIndex = (int)startDistance;
        for (int i = 0; i < intervals; ++i)
        {
            while (path.PositionAtDistancePrecise(lastKeyIndex).z - (pathCameraStartZ) < zSampleFreq * i)
                lastKeyIndex++;

            zCurve.AddKey(pathCameraStartZ + zSampleFreq * i, lastKeyIndex);
        }
    }
    #endregion
}
