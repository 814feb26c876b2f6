/// <summary>
/// Purchase manager subtype that inherits every base default unchanged.
/// </summary>
public class FacebookCanvasInApps : PurchaseManager
{
}
