/*
 * Divides the child camera's orthographic size by the selected level's scale once, so a scale of 2
 * halves it.
 */
using UnityEngine;

public class BoardRender : MonoBehaviour {
	// Use this for initialization
	void Start () 
	{
		Camera cameraToScale = GetComponentInChildren<Camera>();
		cameraToScale.orthographicSize /= Level.Instance.SelectedLevel.scale;
	}
}
