/// <summary>
/// Declares no members, so every value, even zero, stays unnamed.
/// </summary>
public enum LocalNotificationType
{
}
