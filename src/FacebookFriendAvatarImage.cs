/*
 * Shows a friend's or the logged-in user's avatar on an Image on the same object, or on a
 * SpriteRenderer if there is no Image. SetFriendId resolves an id to user data through
 * FacebookManager. Assigning UserData then either renders an avatar the user already has or asks
 * the manager to fetch it, with OnRenderAvatar as the callback. If the friend data has not arrived
 * yet, the component subscribes to the manager's friends-info event and retries when it fires. For
 * the logged-in user without a texture, it listens for the user-avatar event until a texture
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Interfaces.Facebook;

[DisallowMultipleComponent]
public class FacebookFriendAvatarImage : MonoBehaviour
{
    public string FacebookId;
    private FacebookUser userData;
    private FacebookUser m_TheUser;
    private Image m_AvatarImage;
    private SpriteRenderer m_AvatarSpriteRenderer;

    public FacebookUser UserData
    {
        get { return userData; }
        set
        {
            if (userData != value)
            {
                userData = value;
                if (userData == null)
                {
                    return;
                }
                FacebookId = userData.FBUserID;

                // The logged-in user's avatar is never fetched through GetFriendAvatar. It goes
                // straight to OnRenderAvatar, even when null, and a null there registers for the
                // user-avatar event instead.
                if( userData.Avatar == null && userData.FBUserID != FacebookManager.Instance.User.FBUserID )
                {
                    FacebookManager.Instance.GetFriendAvatar( userData, OnRenderAvatar );
                }else
                {
                    OnRenderAvatar( value.Avatar );
                }
            }
        }
    }

    public void SetFriendId( string facebookId )
    {
        if(facebookId != FacebookId )
        {
            FacebookId = facebookId;
            // This id loads a bundled sprite and never looks up friend data.
            if( facebookId == "iMessages" )
            {
                OnRenderAvatar( Resources.Load<Sprite>( "OnDemand/Sprites/iMessages_icon" ).texture );
            }else
            {
                UserData = FacebookManager.Instance.GetFriendData( facebookId );
                // A null result means the friend list has not arrived yet. OnFriendsInfoReceived
                // retries with the stored FacebookId, and the handler stays subscribed until
                // OnDestroy.
                if( UserData == null )
                {
                    FacebookManager.Instance.OnFriendsInfoReceivedEvent -= OnFriendsInfoReceived;
                    FacebookManager.Instance.OnFriendsInfoReceivedEvent += OnFriendsInfoReceived;
                }
            }
        }
    }

    public void OnFriendsInfoReceived()
    {
        UserData = FacebookManager.Instance.GetFriendData( FacebookId );
    }

    void Awake()
    {
        // The Image wins; the SpriteRenderer is looked up only when no Image exists, so at most
        // one of the two references is set.
        m_AvatarImage = GetComponent<Image>();
        if (m_AvatarImage == null)
        {
            m_AvatarSpriteRenderer = GetComponent<SpriteRenderer>();
            if(m_AvatarSpriteRenderer == null )
            {
                Debug.LogError("Please Add an Image or a Sprite Renderer component!");
            }
        }
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(FacebookId))
        {
            SetFriendId( FacebookId );
            RefreshPhoto();
        }
    }

    void OnDestroy()
    {
        if( FacebookManager.Instance != null )
        {
            FacebookManager.Instance.OnFriendsInfoReceivedEvent -= OnFriendsInfoReceived;
            FacebookManager.Instance.OnUserAvatarReceived -= OnRenderAvatar;
        }
    }

    void OnRenderAvatar(Texture2D avatar)
    {
        if (avatar != null && (m_AvatarImage != null || m_AvatarSpriteRenderer != null ))
        {
            if( m_AvatarImage != null )
            {
                // The sprite covers the whole texture with a centred pivot, for example a 64x64
                // rect for a 64x64 texture.
                m_AvatarImage.overrideSprite = Sprite.Create(avatar, new Rect(0, 0, avatar.width, avatar.height), new Vector2(0.5f, 0.5f));
            } else if( m_AvatarSpriteRenderer != null )
            {
                m_AvatarSpriteRenderer.sprite = Sprite.Create(avatar, new Rect(0, 0, avatar.width, avatar.height), new Vector2(0.5f, 0.5f));
            }
            // The user's own texture has arrived, so drop the subscription made in the branch
            // below.
            if (FacebookId == FacebookManager.Instance.User.FBUserID)
            {
                // unregister
                FacebookManager.Instance.OnUserAvatarReceived -= OnRenderAvatar;
            }
        }else
        {
            // With no texture yet for the logged-in user, wait for the manager's user-avatar
            // event, which calls back into this method.
            if (FacebookId == FacebookManager.Instance.User.FBUserID)
            {
                // register for the event for user avatar
                FacebookManager.Instance.OnUserAvatarReceived += OnRenderAvatar;
            }
        }
    }

    public void RefreshPhoto()
    {
        // Re-renders only an avatar that is already held; it never requests one.
        if (UserData != null && UserData.Avatar != null)
        {
            OnRenderAvatar(UserData.Avatar);
        }
    }
}
