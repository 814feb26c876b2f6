/// <summary>
/// Names one of three actions: send, ask for, or invite.
/// </summary>
public enum ActionType
{
	SEND,
	ASK_FOR,
	INVITE
}
