/*
 * Polls the messages popover every frame for its notification count and shows it on a badge,
 * hiding the badge's parent when the count is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationsButton : MonoBehaviour
{
    public Text notificationsNumber;
    public MessagesPopover messagesPopover;

	void Update () {
	    var number = messagesPopover.GetNotificationsNumber();

	    if(notificationsNumber != null)
        {
            notificationsNumber.transform.parent.gameObject.SetActive(number > 0);
            notificationsNumber.text = number.ToString();
        }
	}
}
