using UnityEngine;

/// <summary>
/// Turns the label toward the camera. Unless rotateInX is set, it also adds a roll and offset that
/// grow with sideways distance and shrink with depth.
/// </summary>
public class GemNumberBillboard : MonoBehaviour {
    public Transform cameraTransform;
    public float rotationOffset;
    public bool rotateInX;
    public bool noModifyStars;
    private Vector3 pivotToCamera;
    private Quaternion rotation;
    private float rotationX, rotationY, rotationZ;

    private float distanceX, distanceZ;
    private float maxDistanceX = 21f; //Max en x que tomamos como buena si se mueve en x
    private float FactorX;

    private float minDistanceZ = 42f;
    private float maxDistanceZ = 49f;
    private float FactorZ;

    private float PosX;

    void Start(){
        if (cameraTransform == null){
            cameraTransform = Camera.main.transform;
        }
        // On LOW quality the label never follows camera drags, so UpdateBillboard is never called.
        if (AppConfig.Instance.Quality != QualityLevel.LOW){
            Messenger.AddListener("CameraDrag", UpdateBillboard);
            UpdateBillboard();
        }
        Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    void OnDestroy(){
        Messenger.RemoveListener("CameraDrag", UpdateBillboard);
        Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
    }

    private void OnLevelLoaded(Camera newCamera){
        cameraTransform = newCamera.transform;
    }

    private void UpdateBillboard(){
        pivotToCamera = cameraTransform.position - transform.position;
        rotation = Quaternion.LookRotation(pivotToCamera);
        rotationX = rotation.eulerAngles.x;
        rotationY = rotation.eulerAngles.y;
        rotationZ = rotation.eulerAngles.z;
        if (!rotateInX){
            rotationX = 0;
        }
        rotationY += rotationOffset;

        //Desde que distancia en X hasta X = 21 ? estamos en cono rotatorio
        //0 en X = 0 enr rotación
        //21 en X = 1
        //Si < -21 > 21 no tiene sentido porque no estamos viendo el cartelito...

        distanceX = Vector2.Distance(new Vector2(gameObject.transform.position.x, 0), new Vector2(cameraTransform.position.x, 0));

        // Sideways distance is capped at 21, keeping FactorX in 0..1, e.g. 10.5 gives 0.5.
        distanceX = (distanceX <= maxDistanceX) ? distanceX : maxDistanceX;

        FactorX = distanceX / maxDistanceX;


        //Distancia de Z y cantidad

        distanceZ = gameObject.transform.position.z - cameraTransform.position.z - minDistanceZ;

        // FactorZ is 1 at a depth of 42 from the camera and 0 at 91. It goes negative beyond 91
        // and above 1 nearer than 42.
        FactorZ = 1 - (distanceZ / maxDistanceZ);
        
        if (!rotateInX)
        {

            if (gameObject.transform.position.x < cameraTransform.position.x)
            {
                // A label left of the camera moves left and rolls positive, and the right side
                // mirrors this, e.g. FactorX 1 and FactorZ 1 give a shift of -0.03 and a roll of
                // 16°.
                PosX = (-1) * 0.03f * FactorX * FactorZ;

                if (FactorZ >= 0)
                {
                    rotationZ = (4 + (12 * FactorZ)) * FactorX;
                }
                else
                {
                    rotationZ = (4 + (12 * FactorZ)) * FactorX;
                }
            }
            else
            {
                PosX = (1) * 0.03f * FactorX * FactorZ;

                if (FactorZ >= 0)
                {
                    rotationZ = (-4 - (12 * FactorZ)) * FactorX;
                }
                else
                {
                    rotationZ = (-4 - (12 * FactorZ)) * FactorX;
                }
            }
            gameObject.transform.localPosition = new Vector3(PosX, (0.034f * FactorZ), gameObject.transform.localPosition.z);
        }

        else if (!noModifyStars)
        {
            // The stars' height runs from 0.978 at FactorZ 0 to 1.185 at FactorZ 1.
            gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, 0.978f + (0.207f * FactorZ), gameObject.transform.localPosition.z);
        }

        transform.rotation = Quaternion.Euler(rotationX, rotationY, rotationZ);
    }

}
