using UnityEngine;

[System.Serializable]
public class AnimationMessage
{
    public GameObject targetGo;
    public string methodName;
    public string value;
}

public class AnimationMessageSender : MonoBehaviour
{
    public AnimationMessage[] messages;

    public void SendMessages()
    {
        foreach (AnimationMessage message in messages)
        {
            // A null or empty value calls the method with no argument; otherwise the text is
            // passed as a string, never parsed.
            if (string.IsNullOrEmpty(message.value))
            {
                message.targetGo.SendMessage(message.methodName);
            }
            else
            {
                message.targetGo.SendMessage(message.methodName, message.value);
            }
        }
    }
}
