/*
 * Facebook form of LoginPlatform: the id comes from the current access token, and the picture URL
 * is built from that id.
 */
using Facebook.Unity;

public class LoginPlatformFacebook : LoginPlatform
{
	public override string GetUserId()
	{
		AccessToken token = FB.IsLoggedIn ? AccessToken.CurrentAccessToken : null;
		return token != null ? token.UserId : string.Empty;
	}

	public override string GetUserPictureURL()
	{
		string id = GetUserId();
		// No id gives null, and any other id gives a 64 by 64 Graph API picture URL.
		return string.IsNullOrEmpty(id) ? null : "https://graph.facebook.com/" + id + "/picture?width=64&height=64";
	}

	public static void LoadPictureAPI(string _url, SocialPlatformsManager.LoadPictureCallback _callback)
	{
		InstanceManager.SocialPlatfomsManager.FacebookManager.LoadPictureAPI(_url, _callback);
	}
}
