using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElmeNex.Platform.iOS.ForceTouch;

/*
Magnified fit zoomed in aim is represented by this class
*/
public class ZoomingGlass : MonoBehaviour 
{
	[Range(1f, 4f)]
	public float magnifyingPower;

	public GameObject zoomingGlass;

	public Camera zoomingCamera;

	public TrajectoryDrawer cannonReference;

	public float size = 1f;

	//UI Image render texture
	public UnityEngine.UI.RawImage renderTexture;

	public UnityEngine.UI.Image border;

	public float followSpeed = 10f;
	public float speedThreshold = 10;
	public float timeToReappear = 1f;
	public float floorHeight = 0;

	float alpha = 0;

	float activeTime = 0;

	bool active = false;

	bool fix = false;

	bool touched = false;

	RectTransform rect;
	RectTransform canvasRect;

	public static bool visible = false;

	GameObject hitIndicator
	{
		get { return cannonReference.hitIndicator; }
	}

	void Start()
	{
		Messenger.AddListener<Vector3>("FingerMoved", OnFingerMoved);

		Messenger.AddListener("LongPress", OnLongPress);
		Messenger.AddListener("FingerUp", OnFingerUp);
		Messenger.AddListener("FingerDown", OnFingerDown);

		ForceTouch.OnForceTouchInProgressEvent.AddListener(OnForceTouchInProgress);

		rect = zoomingGlass.GetComponent<RectTransform>();
		canvasRect = zoomingGlass.transform.parent.GetComponentInParent<RectTransform>();

		// A stronger magnification shrinks the view; size 1 and power 2 give an orthographic size
		// of 1.
		zoomingCamera.orthographicSize = 2f * size / magnifyingPower;

		zoomingGlass.transform.localScale = Vector3.one * size;

		// The material is copied so fading _Alpha does not change the shared material.
		renderTexture.material = Instantiate(renderTexture.material) as Material;
		renderTexture.color = new Color(1, 1, 1, 0);
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<Vector3>("FingerMoved", OnFingerMoved);

		Messenger.RemoveListener("LongPress", OnLongPress);
		Messenger.RemoveListener("FingerUp", OnFingerUp);
		Messenger.RemoveListener("FingerDown", OnFingerDown);

		ForceTouch.OnForceTouchInProgressEvent.RemoveListener(OnForceTouchInProgress);
	}

	void Update()
	{
		if (active)
		{
			activeTime += Time.deltaTime;

			// The glass fades out while the aim point is below floorHeight.
			if (hitIndicator.transform.position.y < floorHeight)
			{
				if (zoomingGlass.activeSelf)
				{
					StartCoroutine("AnimateAlpha", 0f);
				}

				return;
			}

			// It reappears only once activeTime reaches timeToReappear and dragging is slow;
			// otherwise it eases toward the aim point.
			if (!zoomingGlass.activeSelf && activeTime >= timeToReappear && Mathf.Abs(cannonReference.cannon.DragSpeed) < speedThreshold)
			{
				StartCoroutine("AnimateAlpha", 1f);
			}
			else
			{
				// Viewport position times canvas size, lowered by half the glass height.
				rect.anchoredPosition = Vector2.Lerp(rect.anchoredPosition, Vector2.Scale((Vector2) Camera.main.WorldToViewportPoint(hitIndicator.transform.position),
					new Vector2(canvasRect.rect.width, canvasRect.rect.height)) - new Vector2(0, rect.rect.height / 2), Time.deltaTime * followSpeed);
			}
		}
		else if (activeTime < 0)
		{
			// While inactive, a negative activeTime counts back up to 0.
			activeTime += Time.deltaTime;
		}
	}

	void OnLongPress()
	{
		if (cannonReference.superAim || !hitIndicator.activeSelf) {
			return;
		}

		ActivateZoomIn();
		fix = true;
		zoomingGlass.transform.localScale = Vector3.one * size;
	}

	void OnForceTouchInProgress(float presureRatio, float presureDuration, bool stable)
	{
		if (cannonReference.superAim || !hitIndicator.activeSelf) {
			return;
		}

		if (!fix && touched) 
		{
			// Pressure 0.4..1.0 maps to 0..1; 0.7 gives 0.5. Full pressure fixes the scale.
			float r = Mathf.Clamp(presureRatio - 0.4f, 0, 0.6f) / 0.6f;

			if (r > 0)
			{
				ActivateZoomIn ();

				if (r == 1)
				{
					fix = true;
				}
			}

			zoomingGlass.transform.localScale = Vector3.one * size * r;
		}
	}

	void ActivateZoomIn()
	{
		rect.anchoredPosition = Vector2.Scale((Vector2) Camera.main.WorldToViewportPoint(hitIndicator.transform.position), new Vector2(canvasRect.rect.width, canvasRect.rect.height)) - new Vector2(0, rect.rect.height / 2);
		// Starting at timeToReappear lets Update show the glass on the next frame.
		activeTime = timeToReappear;
		active = true;
	}

	void OnFingerMoved(Vector3 screenDelta)
	{
		// Dragging 200 units costs one second of activeTime, never going below -0.35.
		activeTime -= Mathf.Abs(cannonReference.cannon.DragAmount) / 200f;
		activeTime = Mathf.Max(-0.35f, activeTime);

		if (Mathf.Abs(cannonReference.cannon.DragSpeed) > speedThreshold)
		{
			activeTime = -0.35f;

			if (zoomingGlass.activeSelf)
			{
				StartCoroutine("AnimateAlpha", 0f);
				fix = false;
			}
		}
	}

	void OnFingerUp()
	{
		Deactivate();
	}

	public void Deactivate()
	{
		touched = false;

		if (active)
		{
			StartCoroutine("AnimateAlpha", 0f);

			activeTime = 0;
			active = false;	

			fix = false;
		}
	}

	void OnFingerDown()
	{
		touched = true;
	}

	IEnumerator AnimateAlpha(float target)
	{
		if (target == 1)
		{
			zoomingGlass.SetActive(true);
			visible = true;
		}

		float t = 0;

		alpha = renderTexture.material.GetFloat("_Alpha");

		// t advances by 6 per second, so a fade takes about a sixth of a second, easing from the
		// current alpha.
		while (t <= 1)
		{
			alpha = Mathf.Lerp(alpha, target, t);
			renderTexture.material.SetFloat("_Alpha", alpha);
			border.color = new Vector4(1, 1, 1, alpha);
			t += Time.deltaTime * 6f;			
			yield return null;
		}

		renderTexture.material.SetFloat("_Alpha", target);
		border.color = new Vector4(1, 1, 1, target);

		if (target == 0)
		{
			zoomingGlass.SetActive(false);
			visible = false;
		}
	}
}
