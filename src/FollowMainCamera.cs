/*
 * Copies the tracked camera's position onto this object every frame, starting with Camera.main and
 * switching to whichever camera a LevelLoaded message supplies.
 */
using UnityEngine;

public class FollowMainCamera : MonoBehaviour {
	public Camera mainCamera;
	// Use this for initialization
	void Start () 
	{
		Messenger.AddListener<Camera>("LevelLoaded", OnLevelLoaded);
		mainCamera = Camera.main;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<Camera>("LevelLoaded", OnLevelLoaded);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(mainCamera != null)
			transform.position = mainCamera.transform.position;
	}

	void OnLevelLoaded(Camera newCamera)
	{
		mainCamera = newCamera;
	}
}
