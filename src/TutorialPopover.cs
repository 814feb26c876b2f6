/*
 * Tutorial popover that can swap its plain background for a masked one with a circular hole around
 * a target. Call UseMask before Show. Hide removes the mask, restores the saved background alpha
 * and clears the flag, so the next Show is unmasked.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialPopover : Popover {
	public	  MaskedBackground	maskedBackground;
	public	  Vector2			maskSize = new Vector2(1f, 1f);
	public	  Vector3			maskOffset = new Vector3(0f, 1f, 0f);
	protected Image				normalBackground;
	private	  bool				useMask = false;
	private	  Vector3			maskPosition;
	private	  float				savedAlpha = 0f;

	protected override void Start() {
		base.Start();
		normalBackground = GetComponent<Image>();
	}

	/// <summary>
	/// These empty overrides keep the base per-frame and frame-rate logic from running.
	/// </summary>
	protected override void Update() {}

	public override void SetTargetFrameRate() {}

	public void UseMask(Vector3 position) {
		useMask = true;
		// With the default offset (0,1,0), a position of (2,0,0) puts the mask at (2,1,0).
		maskPosition = maskOffset + position;
	}

	public override void Show() {
		base.Show();
		if(useMask) {
			Color currentColor = normalBackground.color;
			// The alpha is saved so Hide can restore it after the plain background was made
			// transparent.
			savedAlpha = currentColor.a;
			currentColor.a = 0;
			normalBackground.color = currentColor;
			maskedBackground.gameObject.SetActive(true);
			maskedBackground.SetConfiguration(maskPosition, MaskedBackground.MaskShape.CIRCLE, maskSize, true, true);
		}
	}

	public override void Hide() {
		base.Hide();
		if(useMask) {
			useMask = false;
			maskedBackground.gameObject.SetActive(false);
			Color currentColor = normalBackground.color;
			currentColor.a = savedAlpha;
			normalBackground.color = currentColor;
		}
	}

	public void HideNoBase() {
		// Routes Hide through UIController with no sound.
		UIController.PopoverAction(null, Hide, UISound.NONE);
		
	}
}
