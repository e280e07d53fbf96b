/// <summary>
/// Gives the platform user's id and picture URL, empty or null here. On first access Instance picks
/// the Facebook subclass when the source platform is FACEBOOK, and this base otherwise.
/// </summary>
public class LoginPlatform
{
	private static LoginPlatform instance;

	public static LoginPlatform Instance
	{
		get
		{
			if (instance == null)
			{
				instance = BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK ? new LoginPlatformFacebook() : new LoginPlatform();
			}
			return instance;
		}
	}

	// No platform account: no id, no picture.
	public virtual string GetUserId()
	{
		return string.Empty;
	}

	public virtual string GetUserPictureURL()
	{
		return null;
	}
}
