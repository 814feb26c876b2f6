/// <summary>
/// Store page of the cross-promoted game.
/// </summary>
public static class XPromoAdresses
{
	public static string android_url = "https://play.google.com/store/apps/details?id=com.example.xpromo";
}
