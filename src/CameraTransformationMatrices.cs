using UnityEngine;

// Just sets the camera transformation matrices as global shader properties for use in shaders.
public class CameraTransformationMatrices : MonoBehaviour
{
	void OnPreCull ()
	{
		// Runs every frame before culling so that shaders always see the current camera matrices.
		Shader.SetGlobalMatrix ("_Camera2World", GetComponent<Camera> ().cameraToWorldMatrix);
		Shader.SetGlobalMatrix ("_World2Camera", GetComponent<Camera> ().worldToCameraMatrix);
	}
}
