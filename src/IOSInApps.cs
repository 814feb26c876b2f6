/// <summary>
/// Purchase manager subtype with no members, so base defaults apply.
/// </summary>
public class IOSInApps : PurchaseManager {
}
