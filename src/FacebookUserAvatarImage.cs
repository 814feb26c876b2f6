/*
 * Shows the logged-in user's avatar on the required Image. While enabled it listens for the
 * manager's user-avatar event, and Start renders the avatar the user already has. A null texture
 * triggers a 64x64 avatar request, whose result comes back through that event.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Interfaces.Facebook;

[RequireComponent(typeof(Image))]
[DisallowMultipleComponent]
public class FacebookUserAvatarImage : MonoBehaviour
{
	private FacebookUser m_TheUser;
	private Image m_AvatarImage;

	void Awake()
	{
		m_AvatarImage = GetComponent<Image>();
		if (m_AvatarImage == null)
		{
			Debug.LogError("Please Add an Image component!");
		}
	}

	void Start()
	{
		if (m_TheUser != null)
		{
			OnRenderAvatar(m_TheUser.Avatar);
		}
	}

    void OnEnable()
    {
        FacebookManager.Instance.OnUserAvatarReceived += OnRenderAvatar;
		// OnEnable runs before Start, so Start sees the user read here.
		m_TheUser = FacebookManager.Instance.User;
		if( m_TheUser == null )
		{
			Debug.LogError("[FacebookUserAvatarImage] - OnEnable: The User is not valid!");
		}
    }

    void OnDisable()
    {
        FacebookManager.Instance.OnUserAvatarReceived -= OnRenderAvatar;
    }

    void OnRenderAvatar(Texture2D avatar)
    {
        if (avatar != null)
        {
            m_AvatarImage.overrideSprite = Sprite.Create(avatar, new Rect(0, 0, avatar.width, avatar.height), new Vector2(0.5f, 0.5f));
        }else
		{
			// No callback is passed; the result is received through the OnUserAvatarReceived
			// subscription made in OnEnable.
			FacebookManager.Instance.RequestUserAvatar(64, 64, null);
		}
	}
}
