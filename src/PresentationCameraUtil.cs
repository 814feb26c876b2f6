/*
 * Moves an orthographic camera for presentation moments. A Fittable request lowers the camera on
 * screens that are not 4:3 so the whole table fits. Any other Zoom value glides the camera's
 * position and orthographic size toward a per-presenter target along animationCurve. Either move
 * starts only after GameController reports its resources loaded. RestoreCamera cancels any running
 * move and animates back, using cameraMoved and cameraZoomedIn to choose the undo, and the
 * posYBackup, posPreZoom and sizePreZoom values captured when the move began.
 */
using UnityEngine;
using System.Collections;

public class PresentationCameraUtil : MonoBehaviour {

	[Range(0.1f, 4)]
	public float animationDuration = 1.6f;
	[Range(0.1f, 4)]
	public float olafDuration = 1.6f;
	[Range(0.1f, 4)]
	public float elsaDuration = 1.6f;
	[Range(0.1f, 4)]
	public float svenDuration = 1.6f;
	public AnimationCurve animationCurve;
	/// <summary>
	/// Vertical drop applied at a 16:9 aspect; other aspects scale it linearly in MoveCameraCo.
	/// </summary>
	public float posYFix = 1.136986f;
	private Transform myTransform;
	private Camera myCamera;
	private float posYBackup;
	/// <summary>
	/// Set by a Fittable move and by a zoom respectively. RestoreCameraCo checks cameraMoved first,
	/// so the Y restore wins if both are set, and both flags are cleared when it ends.
	/// </summary>
	private bool cameraMoved;
	private bool cameraZoomedIn;
	public Vector3 olafZoomInPos;
	public float olafZoomInSize;
	public Vector3 elsaZoomInPos;
	public float elsaZoomInSize;
	public Vector3 svenZoomInPos;
	public float svenZoomInSize;
	private Vector3 posPreZoom;
	private float sizePreZoom;
	private void Reset(){
		posYFix = 1.136986f;
		animationDuration = 	1.6f;
	}

	void Awake(){
		this.myTransform = transform;
		// ZoomIn and RestoreCameraCo read and write orthographicSize through this, so the object
		// needs a Camera component.
		this.myCamera = this.GetComponent<Camera> ();
	}

	public void MoveCamera(Zoom zoom){
		StartCoroutine (MoveCameraCo (zoom));
	}

	private IEnumerator MoveCameraCo(Zoom zoom){
		// espera a que este cargdo el level
		while (GameController.instance == null || !GameController.instance.ResourcesLoaded) {
			// Polls once per frame until the level has loaded, so a move requested during loading
			// still runs afterwards.
			yield return null;
		}

		if (zoom == Zoom.Sven)
			yield return new WaitForSeconds (1f);

		// camara para que se vea toda la mesa		
		if (zoom == Zoom.Fittable) {
			// si no es el aspecto original nos aseguramos que la mesa se vea totalmente
			if (Mathf.Abs (Camera.main.aspect - (1024f/768f)) > 0.1f) {
				posYBackup = myTransform.localPosition.y;
				Vector3 tmpLocalPosition = myTransform.localPosition;
				// Example: at aspect 1.6 the camera drops 1.6 × 1.136986 / 1.7778 ≈ 1.023 units. A
				// 4:3 screen is within the 0.1 tolerance and is not moved.
				tmpLocalPosition.y -= Camera.main.aspect * posYFix / (16f/9f);
				myTransform.localPosition = tmpLocalPosition;
				cameraMoved = true;
			}
		}
		// camara enfocada al presentador
		else
			StartCoroutine (ZoomIn (zoom));

	}

	private IEnumerator ZoomIn(Zoom presentation){
		posPreZoom = myTransform.localPosition;
		sizePreZoom = myCamera.orthographicSize;
		Vector3 targetPos = Vector3.zero;
		float targetSize = 0f;
		if (presentation == Zoom.OlafSummer) {
			// Overwrites the shared animationDuration, so a later RestoreCameraCo reuses this
			// presenter's duration.
			animationDuration = olafDuration;
			targetPos = olafZoomInPos;
			targetSize = olafZoomInSize;
		} else if (presentation == Zoom.Snowgies) {
			animationDuration = elsaDuration;
			targetPos = elsaZoomInPos;
			targetSize = elsaZoomInSize;
		} else if (presentation == Zoom.Sven) {
			animationDuration = svenDuration;
			targetPos = svenZoomInPos;
			targetSize = svenZoomInSize;
			if (myCamera.aspect <= (1024f/768f)) {
				// On 4:3 or narrower screens the Sven target is pushed 2.3 units to the right.
				targetPos += Vector3.right * 2.3f;
			}
		}
		float accum = 0;
		// Elapsed time multiplied by this gives progress from 0 to 1 for the curve; the last frame
		// can overshoot 1 before the loop exits.
		float durationPercent = 1 / animationDuration;
		Vector3 tmpLocalPosition = myTransform.localPosition;
		float tmpSize = 0f;
		cameraZoomedIn = true;
		while (accum < animationDuration) {
			accum += Time.deltaTime;
			tmpLocalPosition = Vector3.Lerp (posPreZoom, targetPos, animationCurve.Evaluate (accum * durationPercent));
			tmpSize = Mathf.Lerp (sizePreZoom, targetSize, animationCurve.Evaluate (accum * durationPercent));
			myTransform.localPosition = tmpLocalPosition;
			myCamera.orthographicSize = tmpSize;
			yield return null;
		}
		// Snaps to the exact target because the last frame's elapsed time rarely lands exactly on
		// the duration.
		myTransform.localPosition = targetPos;
		myCamera.orthographicSize = targetSize;
	}

	public void RestoreCamera(){
		// zoom no vuelve si se ha sublevelado (por que se destruyen los objetos)
		if (cameraMoved || cameraZoomedIn) {
			// Stops an in-flight zoom or loading wait so it cannot keep writing the transform
			// during the restore.
			StopAllCoroutines ();
			StartCoroutine (RestoreCameraCo ());
		}
	}

	// devuelve la camara a su estado original. Si es bajada de suelo sube gradualmente y si es zoom deshace
	private IEnumerator RestoreCameraCo(){
		// Halves the duration for this restore only when in paint mode.
		float duration = animationDuration;
		// Needs GameController.instance to exist at restore time.
		if (GameController.instance.gameMode is GameModePaint)
			duration /= 2;
		
		float accum = 0;
		float durationPercent = 1 / duration;
		Vector3 tmpLocalPosition = myTransform.localPosition;
		float origPosY = tmpLocalPosition.y;
		float tmpPosY = 0;
		float tmpSize = 0;
		// Snapshot of the pose at the start of the restore; the loop blends from it back toward
		// the saved values.
		Vector3 origPos = myTransform.localPosition;
		float origSize = myCamera.orthographicSize;
		while (accum < duration) {
			accum += Time.deltaTime;
			if (cameraMoved) {
				tmpPosY = Mathf.Lerp (origPosY, posYBackup, animationCurve.Evaluate (accum * durationPercent));
				tmpLocalPosition.y = tmpPosY;
				myTransform.localPosition = tmpLocalPosition;
			} else {
				// Evaluating the curve at 1 minus progress runs it backwards, so when the curve
				// spans 0 to 1 the blend starts at origPos and ends at posPreZoom.
				tmpLocalPosition = Vector3.Lerp (posPreZoom, origPos, animationCurve.Evaluate (1 - (accum * durationPercent)));
				tmpSize = Mathf.Lerp (sizePreZoom, origSize, animationCurve.Evaluate (1 - (accum * durationPercent)));
				myTransform.localPosition = tmpLocalPosition;
				myCamera.orthographicSize = tmpSize;
			}
			yield return null;
		}
		// nos aseguramos que no falte ni sobre posicion en y
		if (cameraMoved) {
			tmpLocalPosition.y = posYBackup;
			myTransform.localPosition = tmpLocalPosition;
		} else {
			myTransform.localPosition = posPreZoom;
			myCamera.orthographicSize = sizePreZoom;
		}
		cameraMoved = false;
		cameraZoomedIn = false;
	}
}
