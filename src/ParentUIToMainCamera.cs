using UnityEngine;

public class ParentUIToMainCamera : MonoBehaviour
{
	private Transform myTransform;
	private Transform parent;
	private Camera mainCamera;
	
	private Vector3 temp;
	
	private void Start()
	{
		myTransform = transform;
		
		parent = myTransform.parent;
	}
	
	private void Update()
	{
		// Re-read every frame so a camera swapped by scene changes is picked up.
		mainCamera = Camera.main;
		
		// The parent's position is read as screen coordinates, and its z is the camera depth.
		temp = mainCamera.ScreenToWorldPoint(parent.position);
		temp.z = 0;
		
		myTransform.position = temp;
	}
}
