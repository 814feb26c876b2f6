/*
 * Sets up one avatar marker for a Facebook user. Configure compares the given user's ID with the
 * saved player's ID and switches the frames, arrow and avatar to match, using
 * ArrowRotationByPosition to point the arrow.
 */
using UnityEngine;
using Facebook.Unity;


public class PlayerIndicator : MonoBehaviour {

	public GameObject userFrame;
	public GameObject friendFrame;
	public GameObject arrow;

	public GameObject userDefaultImage;
	public FacebookFriendAvatarImage userImage;

	/// <summary>
	/// The avatar always receives the user's ID first. Only the saved player's own marker shows the
	/// user frame and the rotated arrow; any other user gets the friend frame and no arrow.
	/// </summary>
	public void Configure(FacebookUser userData, IndicatorPosition position = IndicatorPosition.UP) {

		userImage.SetFriendId(userData.FBUserID);

		if (userData.FBUserID == Singleton<SaveManager>.Instance.User.FBUserID) {
			// amiguete indica al player

			gameObject.name = string.Format ("Player - {0}", userData.Name);
			userFrame.SetActive(true);
			friendFrame.SetActive(false);
			arrow.SetActive(true);
			arrow.transform.localRotation = ArrowRotationByPosition(position);

			// When not logged in to Facebook, the player's avatar is hidden and the default image
			// is shown instead.
			userDefaultImage.SetActive(!FB.IsLoggedIn);
			userImage.gameObject.SetActive(FB.IsLoggedIn);

		} else {
			// amigo indica a un user

			gameObject.name = string.Format ("User - {0}", userData.Name);
			userFrame.SetActive(false);
			friendFrame.SetActive(true);
			arrow.SetActive(false);

			userDefaultImage.SetActive(false);
			userImage.gameObject.SetActive(true);
		}

	}

	/// <summary>
	/// Rotates only about Z: UP is 0°, DOWN 180°, LEFT -90° and RIGHT 90°. Any other value keeps
	/// the zero rotation set before the switch.
	/// </summary>
	public static Quaternion ArrowRotationByPosition(IndicatorPosition position) {

		Quaternion rotation = Quaternion.Euler (0, 0, 0);

		switch (position) {
		case IndicatorPosition.UP: 
			rotation = Quaternion.Euler (0, 0, 0 );
			break;
		case IndicatorPosition.DOWN: 
			rotation = Quaternion.Euler (0, 0, 180);
			break;
		case IndicatorPosition.LEFT: 
			rotation = Quaternion.Euler (0, 0, -90);
			break;
		case IndicatorPosition.RIGHT: 
			rotation = Quaternion.Euler (0, 0, 90);
			break;
		}

		return rotation;
	}

}
