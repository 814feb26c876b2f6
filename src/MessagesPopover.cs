using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Popover listing the lives friends sent (pending) and the lives friends asked for (requests).
/// </summary>
public class MessagesPopover : Popover
{
    public Text notificationsNumber;
    public Text noMessagesText;

    public Button acceptLivesButton;
    public Button sendLivesButton;

    public RectTransform pendingLivesContainer;
    public Text pendingLivesText;
    public FacebookFriendAvatarImage[] pendingLivesFriends;

    public RectTransform livesRequestsContainer;
    public Text livesRequestsText;
    public FacebookFriendAvatarImage[] livesRequestsFriends;


    /// <summary>
    /// These start empty so that Update and GetNotificationsNumber can read Length before any
    /// callback arrives.
    /// </summary>
    FacebookRequestData[] pendingLives = new FacebookRequestData[0];
    FacebookRequestData[] livesRequests = new FacebookRequestData[0];

    protected new void Awake()
    {
        // Fetches both lists as soon as the popover exists, so the count is known before it is
        // first shown.
        FrozenPeggleFacebookManager.GetPendingLives(OnPendingLivesReceived, false);
        FrozenPeggleFacebookManager.GetLivesRequests(OnLivesRequestsReceived, false);
    }

    public override void Show()
    {
        // Both sections stay collapsed until their callbacks get non-empty data and scale them
        // back to 1.
        pendingLivesContainer.localScale = new Vector3(0, 0, 0);
        livesRequestsContainer.localScale = new Vector3(0, 0, 0);

        FrozenPeggleFacebookManager.GetPendingLives(OnPendingLivesReceived, false);
        FrozenPeggleFacebookManager.GetLivesRequests(OnLivesRequestsReceived, false);

        base.Show();
    }

    protected override void Update()
    {
        int totalNotifications = pendingLives.Length + livesRequests.Length;

        if(notificationsNumber != null)
        {
            // The count's parent is hidden when there is nothing to show.
            notificationsNumber.transform.parent.gameObject.SetActive(totalNotifications > 0);
            notificationsNumber.text = totalNotifications.ToString();
        }

        if(totalNotifications == 0)
        {
            noMessagesText.gameObject.SetActive(true);
        }
        else
        {
            noMessagesText.gameObject.SetActive(false);
        }
    }

    public int GetNotificationsNumber()
    {
        return pendingLives.Length + livesRequests.Length;
    }

    public void OnPendingLivesReceived(FacebookRequestData[] requests)
    {
        pendingLives = requests;

        if (pendingLives != null && pendingLives.Length > 0)
        {
            pendingLivesContainer.localScale = new Vector3(1, 1, 1);
            acceptLivesButton.interactable = true;

            // One sender: name only. More senders: first name, the count of the others, and "s"
            // when there are two or more others. For example, 3 lives gives name, 2, "s", and 2
            // lives gives name, 1, "".
            if (pendingLives.Length <= 1)
            {
                pendingLivesText.text = string.Format(Singleton<Localization>.Instance.Get("receive_live"), pendingLives[0].fromName);
            }
            else
            {
                pendingLivesText.text = string.Format(Singleton<Localization>.Instance.Get("receive_lives"), pendingLives[0].fromName, pendingLives.Length - 1, (pendingLives.Length > 2 ? "s" : string.Empty));
            }

            // Only the first min(slots, requests) avatars are set. With 5 slots and 2 requests,
            // slots 2 to 4 are hidden.
            for (int i = 0; i < pendingLivesFriends.Length; ++i)
            {
                pendingLivesFriends[i].gameObject.SetActive(i < pendingLives.Length);
                if (i < pendingLives.Length)
                    pendingLivesFriends[i].SetFriendId(pendingLives[i].fromId);
            }
        }
        else
        {
            pendingLivesContainer.localScale = new Vector3(0, 0, 0);

            // Null or empty collapses the section and hides every avatar.
            foreach(FacebookFriendAvatarImage friendImage in pendingLivesFriends)
            {
                friendImage.gameObject.SetActive(false);
            }
        }
    }

    public void OnLivesRequestsReceived(FacebookRequestData[] requests)
    {
        livesRequests = requests;

        if (livesRequests != null && livesRequests.Length > 0)
        {
            livesRequestsContainer.localScale = new Vector3(1, 1, 1);
            sendLivesButton.interactable = true;

            if (livesRequests.Length <= 1)
            {
                livesRequestsText.text = string.Format(Singleton<Localization>.Instance.Get("send_live"), livesRequests[0].fromName);
            }
            else
            {
                livesRequestsText.text = string.Format(Singleton<Localization>.Instance.Get("send_lives_plural"), livesRequests[0].fromName, livesRequests.Length - 1, (livesRequests.Length > 2 ? "s" : string.Empty));
            }

            for (int i = 0; i < livesRequestsFriends.Length; ++i)
            {
                livesRequestsFriends[i].gameObject.SetActive(i < livesRequests.Length);
                if (i < livesRequests.Length)
                    livesRequestsFriends[i].SetFriendId(livesRequests[i].fromId);
            }
        }
        else
        {
            livesRequestsContainer.localScale = new Vector3(0, 0, 0);

            foreach (FacebookFriendAvatarImage friendImage in livesRequestsFriends)
            {
                friendImage.gameObject.SetActive(false);
            }
        }
    }

    public void AcceptLives()
    {
        // Disabled at once so that a second tap doesn't accept again. It is enabled again only
        // when a non-empty list arrives.
        acceptLivesButton.interactable = false;

        if (pendingLives.Length > 0)
        {
            Singleton<AnalyticsManager>.Instance.ReceiveFacebookMessage(pendingLives[0].objectId);
        }

        FrozenPeggleFacebookManager.AcceptReceivedLives(
            pendingLives,
            () => {
                Singleton<LivesSystem>.Instance.AddLives(pendingLives.Length);

                // Clearing the list collapses the section and hides its avatars.
                OnPendingLivesReceived(new FacebookRequestData[0]);
            },
            (string error) =>
            {
                // Failure is only logged, and the button stays disabled.
                Debug.LogError("REQUEST ERROR");
            }
        );

        FrozenPeggleFacebookManager.GetPendingLives(OnPendingLivesReceived, false);
    }

    public void SendLives()
    {
        // Disabled at once so that a second tap doesn't send again. It is enabled again only when
        // a non-empty request list arrives.
        sendLivesButton.interactable = false;

        // Both failure callbacks only log.
        FrozenPeggleFacebookManager.SendRequestedLives(
            livesRequests,
            () => {
                OnLivesRequestsReceived(new FacebookRequestData[0]);
            },
            (string error) =>
            {
                Debug.LogError("REQUEST ERROR");
            },
            () =>
            {
                Debug.LogError("REQUEST ERROR");
            }
        );

        FrozenPeggleFacebookManager.GetLivesRequests(OnLivesRequestsReceived, false);
    }
}
