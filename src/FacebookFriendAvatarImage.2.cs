using ElmeNex.Interfaces.Facebook;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// FacebookFriendAvatarImage handle the display of a Facebook Avatar, the user uses this class by extending it or
/// combining the default script with his/her own one
/// </summary>
[DisallowMultipleComponent]
public class FacebookFriendAvatarImage : MonoBehaviour 
{
    public string FacebookId = string.Empty;

    FacebookUser userData = null;
    /// <summary>
    /// Acts only when the value changes. Null stores null but keeps whatever sprite is already
    /// shown. FacebookId follows the assigned user.
    /// </summary>
    public FacebookUser UserData 
    {
        get
        {
            return userData;
        }

        set
        {
            if(userData != value) 
            {
                userData = value;

                if (userData == null)
                {
                    return;
                }

                this.FacebookId = userData.FBUserID;

                // Fetching another player's avatar is asynchronous. A cached avatar, or the
                // player's own, goes straight to OnRenderAvatar, which waits for the avatar event
                // if it is still null.
                if(userData.Avatar == null && userData.FBUserID != ElmeNex.Interfaces.Facebook.FacebookManager.Instance.User.FBUserID)
                {
                    //Solo se recarga el avatar si no es el del propio jugador
                    ElmeNex.Interfaces.Facebook.FacebookManager.Instance.GetFriendAvatar(userData, this.OnRenderAvatar);
                }
                else
                {
                    this.OnRenderAvatar(userData.Avatar);
                }
            }
        }
    }

    /// <summary>
    /// Passing the current id again does nothing. "iMessages" is a special id shown with a bundled
    /// sprite instead of a friend lookup.
    /// </summary>
    public void SetFriendId(string facebookId)
    {
        if(facebookId != this.FacebookId)
        {
            this.FacebookId = facebookId;
            if (facebookId == "iMessages")
            {
                this.OnRenderAvatar(Resources.Load<Sprite>("OnDemand/Sprites/iMessages_icon").texture);
            }
            else
            {
                UserData = ElmeNex.Interfaces.Facebook.FacebookManager.Instance.GetFriendData(facebookId);
                if (UserData == null)
                {
                    // The friend is not known yet, so it is retried when friend info arrives.
                    // OnDestroy removes this handler.
                    ElmeNex.Interfaces.Facebook.FacebookManager.Instance.OnFriendsInfoReceivedEvent -=
                        this.OnFriendsInfoReceived;
                    ElmeNex.Interfaces.Facebook.FacebookManager.Instance.OnFriendsInfoReceivedEvent +=
                        this.OnFriendsInfoReceived;
                }
            }
        }
    }

    public void OnFriendsInfoReceived()
    {
        UserData = ElmeNex.Interfaces.Facebook.FacebookManager.Instance.GetFriendData(this.FacebookId);
    }

    private Image m_AvatarImage = null;
    private SpriteRenderer m_AvatarSpriteRenderer = null;

    /// <summary>
    /// An Image is preferred. The SpriteRenderer is used only when no Image exists, and
    /// OnRenderAvatar fills whichever one was found.
    /// </summary>
    void Awake () 
    {
        m_AvatarImage = GetComponent<Image>();
        if (m_AvatarImage == null)
        {
            m_AvatarSpriteRenderer = GetComponent<SpriteRenderer>();
            if (m_AvatarSpriteRenderer == null)
            {
                Debug.LogError("Please Add an Image or a Sprite Renderer component!");
            }
        }
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(this.FacebookId))
        {
            this.SetFriendId(FacebookId);
            RefreshPhoto();
        }
    }

    void OnDestroy()
    {
        // The manager may already be gone during teardown, so unsubscribing is skipped then.
        if (ElmeNex.Interfaces.Facebook.FacebookManager.Instance != null)
        {
            ElmeNex.Interfaces.Facebook.FacebookManager.Instance.OnFriendsInfoReceivedEvent -=
                this.OnFriendsInfoReceived;
            ElmeNex.Interfaces.Facebook.FacebookManager.Instance.OnUserAvatarReceived -= this.OnRenderAvatar;
        }
    }

    /// <summary>
    /// The sprite covers the whole texture with a centred pivot. For the player's own id, a null
    /// avatar subscribes to the user-avatar event, and a later successful render unsubscribes it.
    /// </summary>
    void OnRenderAvatar(Texture2D avatar)
    {
        if (avatar != null && (m_AvatarImage != null || m_AvatarSpriteRenderer != null))
        {
            if (m_AvatarImage != null)
            {
                m_AvatarImage.overrideSprite = Sprite.Create(avatar,
                    new Rect(0f, 0f, (float) avatar.width, (float) avatar.height),
                    new Vector2(0.5f, 0.5f));
            }
            else if (m_AvatarSpriteRenderer != null)
            {
                m_AvatarSpriteRenderer.sprite = Sprite.Create(avatar,
                    new Rect(0f, 0f, (float) avatar.width, (float) avatar.height),
                    new Vector2(0.5f, 0.5f));
            }

            if (FacebookId == FacebookManager.Instance.User.FBUserID)
            {
                FacebookManager.Instance.OnUserAvatarReceived -= OnRenderAvatar;
            }
        }
        else
        {
            if (FacebookId == FacebookManager.Instance.User.FBUserID)
            {
                FacebookManager.Instance.OnUserAvatarReceived += OnRenderAvatar;
            }
        }
    }

    public void RefreshPhoto()
    {
        if (UserData != null && UserData.Avatar != null)
        {
            OnRenderAvatar(UserData.Avatar);
        }
    }
}
