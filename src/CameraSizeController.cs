using UnityEngine;

/// <summary>
/// Fits the orthographic and perspective cameras to the screen aspect, interpolating each value
/// between its 4:3 and 16:9 settings.
/// </summary>
public class CameraSizeController : MonoBehaviour {
	private const float maxAspect = 16f / 9f;
	private const float minAspect = 4f / 3f;

	/// <summary>
	/// Static so that other code can read the fitted values; every instance overwrites them when it
	/// refits.
	/// </summary>
	public static float ortographicCameraSize = 0f;
	public static Vector3 ortographicCameraPosition = Vector3.zero;

	public Camera ortographicCamera;
	public Camera perspectiveCamera;
	public Mode mode;

	private float previousAspect;

	// Each camera component will be adjusted depending on the actual aspect ratio, between the max and the min aspect values.
	public float targetWidth = 12.53f;
	public float maxAspectSize = 5.761809f;
	public float maxAspectPosition = 9.98f;
	public float maxAspectDepth = -21.08f;
	public float minAspectSize = 6.31f;
	public float minAspectPosition = 9.43f;
	public float minAspectDepth = -22.71f;

	//flag to prevent the cameras would change their attributes
	public bool allowChange = true;

	public enum Mode {
		LINEAR_INTERP,
		CONSTANT_WIDTH
	}

	private void Awake() {
		// Sizes shrink with the level scale. The position gap also shrinks, but the 16:9 position
		// stays fixed. For example, at scale 2 the gap 9.98 - 9.43 = 0.55 becomes 0.275, so the
		// 4:3 position becomes 9.705.
		maxAspectSize /= Level.Instance.SelectedLevel.scale;
		minAspectSize /= Level.Instance.SelectedLevel.scale;
		float posDifBetweenCams = (maxAspectPosition - minAspectPosition) / Level.Instance.SelectedLevel.scale;
		minAspectPosition = maxAspectPosition - posDifBetweenCams;

		UpdateOrtographicPositionAndSize();

		previousAspect = ortographicCamera.aspect;
		ChangeOrtographicCamera(ortographicCamera.aspect);
		ChangePerspectiveCamera(ortographicCamera.aspect);
	}


	private void Update() {
		// Refits only when the aspect changes, so a value set by hand holds until the next change.
		if (previousAspect != ortographicCamera.aspect) {
			ChangeOrtographicCamera(ortographicCamera.aspect);
			ChangePerspectiveCamera(ortographicCamera.aspect);
			previousAspect = ortographicCamera.aspect;
		}
	}

	private void ChangeOrtographicCamera(float aspect) {
		if (allowChange && null != ortographicCamera) {
			UpdateOrtographicPositionAndSize();
			ortographicCamera.orthographicSize = ortographicCameraSize;
			ortographicCamera.transform.position = ortographicCameraPosition;
		}
	}
		
	private void ChangePerspectiveCamera(float aspect) {
		if (allowChange && null != perspectiveCamera) {
			perspectiveCamera.transform.position = new Vector3(perspectiveCamera.transform.position.x,
											GetParamValue(ortographicCamera.aspect, maxAspectPosition, minAspectPosition),
											GetParamValue(ortographicCamera.aspect, maxAspectDepth, minAspectDepth));
		}
	}
	/// <summary>
	/// Straight line through (16/9, maxAspectParam) and (4/3, minAspectParam). It is not clamped,
	/// so aspects outside that range extrapolate. At aspect 1.5556 it returns the average of the
	/// two values.
	/// </summary>
	public static float GetParamValue(float actualAspectRatio, float maxAspectParam, float minAspectParam) {
		float aspectDiff = maxAspect - minAspect;
		float paramDiff = (maxAspectParam - minAspectParam) / aspectDiff;
		float b = maxAspectParam - paramDiff * maxAspect;
		return actualAspectRatio * paramDiff + b;
	}

	private void UpdateOrtographicPositionAndSize() {
		if(mode == Mode.LINEAR_INTERP) {
			ortographicCameraSize = GetParamValue(ortographicCamera.aspect, maxAspectSize, minAspectSize);
		} else {
			// orthographicSize is half the height, so size * aspect = targetWidth keeps the
			// half-width constant. At 16:9 this gives 12.53 / 1.778 ≈ 7.05.
			ortographicCameraSize = targetWidth / (ortographicCamera.aspect);
		}
		ortographicCameraPosition = new Vector3(ortographicCamera.transform.position.x,
												GetParamValue(ortographicCamera.aspect, maxAspectPosition, minAspectPosition),
												ortographicCamera.transform.position.z);
	}
}
