/*
 * Sets up a map marker for a player. The local user, matched by Facebook ID against the saved
 * user, gets the user frame and a direction arrow, plus a default image in place of the avatar
 * when not logged in to Facebook. Any other user gets the friend frame and the avatar, with no
 * arrow. ArrowRotationByPosition turns a direction into a rotation about z.
 */
using UnityEngine;
using Facebook.Unity;


public class PlayerIndicator : MonoBehaviour {

	public GameObject userFrame;
	public GameObject friendFrame;
	public GameObject arrow;
	public GameObject userDefaultImage;

	public FacebookFriendAvatarImage userImage;

	public void Configure(FacebookUser userData, IndicatorPosition position = IndicatorPosition.UP) {

		userImage.SetFriendId(userData.FBUserID);
		if (userData.FBUserID == SaveManager.Instance.User.FBUserID ) {
			gameObject.name = string.Format("Player - {0}", userData.Name);
			userFrame.SetActive(true);
			friendFrame.SetActive(false);
			arrow.SetActive(true);
			arrow.transform.localRotation = ArrowRotationByPosition(position);
			userDefaultImage.SetActive(!FB.IsLoggedIn);
			userImage.gameObject.SetActive(FB.IsLoggedIn);
		} else {
			gameObject.name = string.Format("User - {0}", userData.Name);
			userFrame.SetActive(false);
			friendFrame.SetActive(true);
			arrow.SetActive(false);
			userDefaultImage.SetActive(false);
			userImage.gameObject.SetActive(true);
		}
	}

	public static Quaternion ArrowRotationByPosition(IndicatorPosition position) {
		// Values outside the four cases keep this identity rotation, so the arrow points as it
		// does for UP.
		Quaternion arrowRotation = Quaternion.Euler(0, 0 , 00);
		switch (position) {
			case IndicatorPosition.UP: //0
				arrowRotation = Quaternion.Euler(0, 0 , 000);
				break;
			case IndicatorPosition.DOWN: //180
				arrowRotation = Quaternion.Euler(0, 0 , 180);
				break;
			case IndicatorPosition.LEFT://-90
				arrowRotation = Quaternion.Euler(0, 0 , -90);
				break;
			case IndicatorPosition.RIGHT://90
				arrowRotation = Quaternion.Euler(0, 0 , 90);
				break;
		}
		return arrowRotation;
	}
}
