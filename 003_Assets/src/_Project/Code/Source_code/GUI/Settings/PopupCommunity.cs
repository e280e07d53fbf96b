using UnityEngine;

public class PopupCommunity : Popup
{
	public void OnFacebookClicked()
	{
		Open("TID_COMMUNITY_FACEBOOK_LINK");
	}

	public void OnTwitterClicked()
	{
		Open("TID_COMMUNITY_TWITTER_LINK");
	}

	public void OnForumClicked()
	{
		Open("TID_COMMUNITY_FORUM_LINK");
	}

	public void OnCloseClicked()
	{
		Close();
	}

	private void Open(string _tid)
	{
		string url = Localization.Get(_tid);
		if (!string.IsNullOrEmpty(url) && url != _tid)
		{
			Application.OpenURL(url);
		}
	}
}
