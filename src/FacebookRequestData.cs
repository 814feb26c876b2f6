using Facebook.Unity;

/// <summary>
/// One app request (a life or flower sent or asked for) as the sign-in service lists it.
/// </summary>
public class FacebookRequestData
{
	public string id;
	public string fromId;
	public string fromFirstName;
	public string fromName;
	public string objectId;
	public OGActionType actionType;
}
