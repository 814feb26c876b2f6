/*
 * Swings registered shop items like pendulums, driven by this object's horizontal movement. Each
 * frame the sideways move since the last frame pushes a shared angle, a sine term pulls it back
 * toward zero, and a friction factor chosen at random for each object damps it. Every registered
 * transform gets the same local Z rotation.
 */
using UnityEngine;
using System.Collections.Generic;

public class HangingItemEffect : MonoBehaviour {
	private List<Transform> shopElements;
	private int countShopElements;
	private float currentX, lastX;
	private float angle;
	private float angularVelocity;
	private float friction;

	private Transform _transform;

	void Awake() {
		shopElements = new List<Transform>();
	}

	// Use this for initialization
	void Start () {
		_transform = transform;
		friction = Random.Range(0.88f, 0.92f);
		currentX = transform.position.x;
		lastX = currentX;
	}
	
	// Update is called once per frame
	void Update () {
		if (countShopElements > 0) {
			currentX = _transform.position.x;
			float deltaX = currentX - lastX;
			// The move is clamped to ±0.5 units per frame. Example: at angle 0, with velocity 0,
			// deltaX 0.2 and friction 0.9, velocity changes by -0.35 and becomes -0.315 degrees
			// per frame after damping.
			if (Mathf.Abs(deltaX) > 0.5f)
				deltaX = Mathf.Sign(deltaX)*0.5f;
			angularVelocity -= Mathf.Sin(Mathf.Deg2Rad*angle)*4;
			angularVelocity -= deltaX*Mathf.Cos(Mathf.Deg2Rad*angle)*1.75f;
			angularVelocity *= friction;
			angle += angularVelocity;
			lastX = currentX;
			for (int i = 0; i < countShopElements; i++)
				shopElements[i].localRotation = Quaternion.Euler(0, 0, angle);
		}
	}

	public void AddShopElement(Transform shopElement) {
		shopElements.Add(shopElement);
		countShopElements = shopElements.Count;
	}
}
