/// <summary>
/// Keeps the Weibo login state as a profile copied from the SDK user; a null profile means logged
/// out.
/// </summary>
public class WeiboManager
{
	public class UserProfile
	{
		public string id = string.Empty;
		public string name = string.Empty;
		public string pictureUrl = string.Empty;
	}

	public delegate void Callback();

	public Callback OnLoginSucceed;
	public Callback OnLoginErrorCallBack;

	private UserProfile profile;

	public bool IsLoggedIn
	{
		get { return profile != null; }
	}

	public UserProfile GetUserProfile()
	{
		// When logged out this returns a fresh empty profile, so callers read empty strings rather
		// than null.
		return profile ?? new UserProfile();
	}

	public void Login()
	{
		WeiboSDK.Login(OnLogin);
	}

	private void OnLogin(WeiboSDK.User _user)
	{
		// A null user counts as a failed login and leaves any earlier profile in place.
		if (_user == null)
		{
			if (OnLoginErrorCallBack != null)
			{
				OnLoginErrorCallBack();
			}
			return;
		}
		profile = new UserProfile();
		profile.id = _user.id;
		profile.name = _user.screenName;
		profile.pictureUrl = _user.avatarUrl;
		if (OnLoginSucceed != null)
		{
			OnLoginSucceed();
		}
	}

	public void Logout()
	{
		profile = null;
	}
}
