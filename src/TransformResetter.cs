/*
 * Saves the world rotation at Start; ResetRotation restores it, so it must not run before Start.
 */
using UnityEngine;

public class TransformResetter : MonoBehaviour 
{
	private Transform 		_transform;
	private Quaternion 		_originalRotation;

    void Start() 
    {
    	_transform 			= transform;
    	_originalRotation 	= _transform.rotation;
        
    }
    
    public void ResetRotation () {
    	_transform.rotation = _originalRotation;
    }
}
