/*
 * Fronts two social backends, Facebook and Weibo, and sends each call to one of them.
 * isUsingFacebook reads the config's Weibo ban on every call, so the backend follows the config at
 * each call. Friends, invites and feed posts exist only on the Facebook side. Pictures are
 * downloaded as textures through a coroutine.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;

public class SocialPlatformsManager
{
	public delegate void LoadPictureCallback(Texture texture);

	private FacebookManager facebookManager = new FacebookManager();
	private WeiboManager weiboManager = new WeiboManager();
	private GameObject feedSender;

	public FacebookManager FacebookManager
	{
		get { return facebookManager; }
	}

	public WeiboManager WeiboManager
	{
		get { return weiboManager; }
	}

	// Weibo is used only where the settings do not ban it.
	public bool isUsingFacebook()
	{
		return InstanceManager.Config.isSocialPlatformBanned("weibo");
	}

	public void Init()
	{
		if (isUsingFacebook())
		{
			facebookManager.Init();
		}
		else
		{
			// The Weibo path has no init step here and goes straight to SetInitalized.
			SetInitalized();
		}
	}

	public void SetInitalized()
	{
		Debug.Log("[SOCIAL] initialized, logged in: " + IsLoggedIn());
	}

	public bool IsLoggedIn()
	{
		return isUsingFacebook() ? facebookManager.IsLoggedIn() : weiboManager.IsLoggedIn;
	}

	public void Login()
	{
		if (isUsingFacebook())
		{
			facebookManager.Login();
		}
		else
		{
			weiboManager.Login();
		}
	}

	public void Logout()
	{
		if (isUsingFacebook())
		{
			facebookManager.Logout();
		}
		else
		{
			weiboManager.Logout();
		}
	}

	public string GetUserId()
	{
		if (!isUsingFacebook())
		{
			return weiboManager.GetUserProfile().id;
		}
		Facebook.Unity.AccessToken token = Facebook.Unity.AccessToken.CurrentAccessToken;
		// An id comes back only with both a current token and a logged-in manager; otherwise it is
		// empty.
		return token != null && facebookManager.IsLoggedIn() ? token.UserId : string.Empty;
	}

	public string GetUserName()
	{
		return isUsingFacebook() ? facebookManager.userName : weiboManager.GetUserProfile().name;
	}

	// The ids of the player's friends on the platform, as a JSON array.
	public JSONNode GetFriendsIdsAsJSON()
	{
		if (!IsLoggedIn() || !isUsingFacebook())
		{
			return null;
		}
		JSONArray ids = new JSONArray();
		JSONArray friends = facebookManager.GetUserFriends();
		// A null friends list yields an empty array, not null.
		for (int i = 0; friends != null && i < friends.Count; i++)
		{
			ids.Add(friends[i]["id"]);
		}
		return ids;
	}

	public void InviteFriends(string _title, string _desc)
	{
		if (isUsingFacebook())
		{
			facebookManager.InviteFriends(_title, _desc);
		}
	}

	// The button that asked for the post; it hides once the post is sent.
	public void SetFeedSender(GameObject _sender)
	{
		feedSender = _sender;
	}

	public void PostToFeed(NewsFeed _newsFeed)
	{
		if (!isUsingFacebook())
		{
			return;
		}
		facebookManager.PostToFeed(_newsFeed);
		// The sender is hidden and forgotten after one post, so a later post leaves it alone.
		if (feedSender != null)
		{
			feedSender.SetActive(false);
			feedSender = null;
		}
	}

	public void LoadPictureAPI(string _facebookId, LoadPictureCallback _callback)
	{
		facebookManager.LoadPictureAPI(FacebookManager.GetPictureURL(_facebookId, 64, 64), _callback);
	}

	public void LoadPictureURL(string _url, LoadPictureCallback _callback)
	{
		// This class is not a MonoBehaviour, so the coroutine runs on InstanceManager.
		InstanceManager.Instance.StartChildCoroutine(LoadPictureEnumerator(_url, _callback));
	}

	public IEnumerator LoadPictureEnumerator(string _url, LoadPictureCallback _callback)
	{
		WWW www = new WWW(_url);
		yield return www;
		if (_callback != null)
		{
			// On a download error the callback gets null instead of a texture.
			_callback(string.IsNullOrEmpty(www.error) ? www.texture : null);
		}
	}
}
