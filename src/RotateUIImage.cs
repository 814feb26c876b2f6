using UnityEngine;

public class RotateUIImage : MonoBehaviour 
{
    [Range(-360, 360)]
    public float angle = -1; //Angle the image rotate over second.
    RectTransform _myRectTransfom;

	// Use this for initialization
	void Start () 
    {
        _myRectTransfom = GetComponent<RectTransform>();

        if(_myRectTransfom == null)
        {
            enabled = false;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // angle is in degrees per second, so -1 turns the image one degree per second.
        _myRectTransfom.Rotate(0, 0, angle * Time.deltaTime);
	}
}
