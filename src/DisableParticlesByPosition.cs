/*
 * Stops a particle system while its position is horizontally near or beyond the main camera's left
 * or right edge, and restarts it when it comes back. Only the viewport x is checked. The
 * emissionDisabled flag makes Stop and Play run only on a change, not every frame.
 */
using UnityEngine;

public class DisableParticlesByPosition : MonoBehaviour {

	[Range(0f, 1f)]
	public float minViewportPos = 0.1f;

	[Range(0f, 1f)]
	public float maxViewportPos = 0.9f;

	private Camera mainCamera;

	private Transform _transform;

	private ParticleSystem _particleSytem;

	private Vector3 positionInViewport;

	private bool emissionDisabled;

	void Start() {
		mainCamera = Camera.main;
		_transform = transform;
		_particleSytem = GetComponent<ParticleSystem>();
	}

	void Update() {
		positionInViewport = mainCamera.WorldToViewportPoint(_transform.position);
		// For example, with the defaults 0.1 and 0.9, emission runs only while the viewport x is
		// strictly between those bounds.
		if (positionInViewport.x <= minViewportPos || positionInViewport.x >= maxViewportPos) {
			if (!emissionDisabled) {
				emissionDisabled = true;
				_particleSytem.Stop();
			}
		} else {
			if (emissionDisabled) {
				emissionDisabled = false;
				_particleSytem.Play();
			}
		}
	}
}
