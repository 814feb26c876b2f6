using ElmeNex.Interfaces.Facebook;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FacebookUserAvatarImage handle the display of a Facebook Avatar, the user uses this class by extending it or
/// combining the default script with his/her own one
/// </summary>
[RequireComponent(typeof(Image))]
[DisallowMultipleComponent]
public class FacebookUserAvatarImage : MonoBehaviour 
{
    private FacebookUser m_TheUser;

    private Image m_AvatarImage = null;

    void Awake () 
    {
        m_AvatarImage = GetComponent<Image>();
        if (m_AvatarImage == null)
        {
            Debug.LogError("Please Add an Image component!");
        }
    }

    /// <summary>
    /// OnEnable runs before Start and has already captured the user, so any cached avatar is drawn
    /// at once.
    /// </summary>
    void Start()
    {
        if (m_TheUser != null)
        {
            OnRenderAvatar(m_TheUser.Avatar);
        }
    }

    /// <summary>
    /// Subscribing on enable lets an avatar that arrives later repaint this image. The user is
    /// re-read on every enable.
    /// </summary>
    void OnEnable()
    {
        Singleton<FacebookManager>.Instance.OnUserAvatarReceived += OnRenderAvatar;

        m_TheUser = Singleton<FacebookManager>.Instance.User;

        if (m_TheUser == null)
        {
            Debug.LogError("[FacebookUserAvatarImage] - OnEnable: The User is not valid!");
        }
    }

    void OnDisable()
    {
        Singleton<FacebookManager>.Instance.OnUserAvatarReceived -= OnRenderAvatar;
    }

    void OnRenderAvatar(Texture2D avatar)
    {
        if (avatar != null)
        {
            m_AvatarImage.overrideSprite = Sprite.Create(avatar, new Rect(0f, 0f, avatar.width, avatar.height), new Vector2(0.5f, 0.5f));
        }
        else
        {
            // Asks for a 64×64 avatar. The result comes back through OnUserAvatarReceived, which
            // calls this method again.
            Singleton<FacebookManager>.Instance.RequestUserAvatar(64, 64, null);
        }
    }
}
