using UnityEngine;

/// <summary>
/// Disable or enable animation by position
/// </summary>

public class DisableParticlesByPosition : MonoBehaviour
{
	[Range(0.0f, 1.0f)]		
	public float minViewportPos = 0.1f;					//min viewport position
	[Range(0.0f, 1.0f)]		
	public float maxViewportPos = 0.9f;					//max viewport position
	
	private Camera mainCamera;							//mainCamera reference
	private Transform _transform;						//transform reference
	private ParticleSystem _particleSytem;				//particleSystem reference
	private Vector3 positionInViewport;					//position component reference
	
	private bool emissionDisabled = false;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		// Camera.main is cached once, so a camera swapped in later is not followed.
		mainCamera = Camera.main;
		_transform = transform;
		_particleSytem = GetComponent<ParticleSystem>();
	}
	
	/// <summary>
	/// Manage particles actions
	/// </summary>
	private void Update ()
	{
		positionInViewport = mainCamera.WorldToViewportPoint(_transform.position);
		
		// Only the horizontal viewport position is checked; y and depth are ignored.
		if(positionInViewport.x <= minViewportPos || positionInViewport.x >= maxViewportPos)
		{
			// The flag makes Stop and Play fire only on edge crossings, not every frame.
			if(!emissionDisabled)
			{
				emissionDisabled = true;
				// Stop lets particles already emitted finish rather than clearing them.
				_particleSytem.Stop();	
			}
		}
		else
		{
			if(emissionDisabled)
			{
				emissionDisabled = false;
				_particleSytem.Play();
			}
		}
	}
}
