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
		return profile ?? new UserProfile();
	}

	public void Login()
	{
		Debug.Log("[WEIBO] no Weibo client on this device");
		if (OnLoginErrorCallBack != null)
		{
			OnLoginErrorCallBack();
		}
	}

	public void Logout()
	{
		profile = null;
	}
}
