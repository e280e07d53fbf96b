using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/**
 * 
 * Manager that will hold all Friends available to each platform the game is logging to.
 * Friends related updates will be made here.
 * 
 */ 
public class FriendsManager
{
	public delegate void OnFriendsUpdated();
	/// <summary>
	/// Raised only from Update, never straight from the network callbacks, so listeners always run
	/// on the polling path.
	/// </summary>
	public OnFriendsUpdated onFriendsUpdated;
	
	private const string PLATFORM_FACEBOOK_KEY = "facebook";
	
	private const string DEBUG_TAG="[FriendsMng] ";
	public static void Log(string _msg)
	{
		Debug.Log(DEBUG_TAG+_msg);
	}
	
	public static void LogError(string _msg)
	{
		Debug.LogError(DEBUG_TAG+_msg);
	}
	
	private bool isAuthenticated;
	private bool isFbLoggedIn;
	
	/// <summary>
	/// Keyed by social platform key. It is created on the first non-null mapping, so it stays null
	/// until a response arrives.
	/// </summary>
	private Dictionary<string,List<string>> friends;
	private bool needsToNotifyFriends;
	
	/// <summary>
	/// Takes priority over needsToNotifyFriends in Update, so a pending notification waits until
	/// the sync request has been sent.
	/// </summary>
	private bool needsToSyncFriends;
	
	public FriendsManager()
	{
		Setup();
	}
	
	/// <summary>
	/// Undoes the subscriptions made in Setup; without it the network keeps calling the handlers on
	/// this instance.
	/// </summary>
	public void Destroy()
	{
		// Unregister to social events
		RequestNetwork request = InstanceManager.RequestNetwork;
		if(request!=null)
		{
			request.onSocialResponse-=OnSocialResponse;
			request.onSocialResponseError-=OnSocialResponseError;
		}
	}
	
	/// <summary>
	/// Clears state only: the dictionary instance and the event subscriptions are kept.
	/// </summary>
	public void Reset()
	{
		isAuthenticated = false;
		isFbLoggedIn = false;
		needsToSyncFriends = false;
		needsToNotifyFriends = false;
		if(friends!=null)
		{
			friends.Clear();
		}
	}
	
	private void Setup()
	{
		Reset();
		
		RequestNetwork request = InstanceManager.RequestNetwork;
		if(request!=null)
		{
			request.onSocialResponse+=OnSocialResponse;
			request.onSocialResponseError+=OnSocialResponseError;
		}
	}
	
	public void Update()
	{
		// Login state is polled, so a change is detected by comparing with the value cached on the
		// previous call.
		bool authenticated = Social.localUser.authenticated;
		if(isAuthenticated!=authenticated)
		{
			// If authenticated was true and has change it means player has logout, we need no longuer include his friends
			if(isAuthenticated)
			{
				// The key comes from the current RequestNetwork platform, so it must still match
				// the key the list was stored under.
				DiscardPlatformFriends(GetSocialPlatformKey());
				needsToNotifyFriends=true;
			}
			// If authenticated was false and has change it means the player has login, we need to sync every time player logs-in
			else
			{
				needsToSyncFriends=true;
			}
			
			isAuthenticated=authenticated;
		}
		
		// Check if isFbLoggedIn has change since last update
		if(InstanceManager.SocialPlatfomsManager!=null)
		{
			authenticated = InstanceManager.SocialPlatfomsManager.IsLoggedIn();
			if(isFbLoggedIn!=authenticated)
			{
				// same as above ...
				if(isFbLoggedIn)
				{
					DiscardPlatformFriends(PLATFORM_FACEBOOK_KEY);
					needsToNotifyFriends=true;
				}
				else
				{
					needsToSyncFriends=true;
				}
				
				isFbLoggedIn=authenticated;
			}
		}
		
		if(needsToSyncFriends)
		{
			// Only sync once we are logged to the server
			if(InstanceManager.RequestNetwork.IsLogged())
			{
				// Retried on every Update until the server session exists. The flag clears once
				// the request is sent, and listeners are told when the response lands.
				SyncFriends();
				needsToSyncFriends=false;
			}
		}
		else if(needsToNotifyFriends)
		{
			NotifyFriends();
			needsToNotifyFriends=false;
		}
	}
	
	private void OnSocialResponse(string _action, JSONNode _result)
	{
		switch(_action)
		{
		case "/api/social/mappings":
			JSONNode mappings = _result;
			if(_result!=null)
			{
				// Log stuff...
				Debug.Log(mappings.ToString());

				string socialPlatfomKey = null;

				// Set up local player friends
				socialPlatfomKey = GetSocialPlatformKey();
				// AddPlatformFriends skips a null node, so a platform missing from the reply keeps
				// its previous list.
				AddPlatformFriends(socialPlatfomKey,mappings[socialPlatfomKey]);
				
				// Set up facebook friends
				socialPlatfomKey = PLATFORM_FACEBOOK_KEY;
				AddPlatformFriends(socialPlatfomKey,mappings[socialPlatfomKey]);

				// Notify registered objects that list has updated
				needsToNotifyFriends = true;
			}
			break;
		}
	}
	
	private void OnSocialResponseError(string action,JSONNode result)
	{
		// There was a problem, notify friends anyway so the user list is refreshed
		needsToNotifyFriends=true;
	}
	
	private string GetSocialPlatformKey()
	{
		return LoginManager.GetSocialPlatformKeyFromPlatform(InstanceManager.RequestNetwork.platform);
	}
	
	private void DiscardPlatformFriends(string _platformKey)
	{
		if(friends!=null && friends.ContainsKey(_platformKey))
		{
			friends.Remove(_platformKey);
		}
	}
	
	private void AddPlatformFriends(string _platformKey, JSONNode platformNode)
	{
		if(platformNode!=null)
		{
			if(friends==null)
			{
				friends = new Dictionary<string, List<string>>();
			}
			
			if(!friends.ContainsKey(_platformKey))
			{
				friends.Add(_platformKey,new List<string>());
			}
			
			List<string> platformList = friends[_platformKey];
			// Reusing and clearing the list makes each response replace, not append to, that
			// platform's friends. Duplicate ids inside one response are kept.
			platformList.Clear();
			foreach(JSONNode platformFriendNode in platformNode.Childs)
			{
				platformList.Add(platformFriendNode.Value);
			}
		}	
	}
	
	/// <summary>
	/// True only while the request waits to be sent, not while its response is pending.
	/// </summary>
	public bool IsSynchronizing()
	{
		return needsToSyncFriends;
	}
	
	private void NotifyFriends()
	{
		if(onFriendsUpdated!=null)
		{
			onFriendsUpdated();
		}
	}
	
	/// <summary>
	/// Sums every platform list, so a friend mapped on both platforms counts twice: 3 local plus 2
	/// Facebook gives 5.
	/// </summary>
	public int GetFriendsPlayingAmount()
	{
		int amount=0;
		
		if(friends!=null)
		{
			foreach(KeyValuePair<string,List<string>> item in friends)
			{
				amount+=item.Value.Count;
			}					
		}
		
		return amount;
	}
	
	/**
	 * Sends the friends ids of every logged platform to get their mappings.
	 */
	private void SyncFriends()
	{
		RequestNetwork request = InstanceManager.RequestNetwork;
		if (request!=null)
		{
			JSONNode mapping = new JSONClass();
			
			// Add local player friends if logged to a platform
			if(Social.localUser.authenticated)
			{
				JSONArray platformArray = new JSONArray();
				foreach (IUserProfile friend in Social.localUser.friends)
				{
					platformArray.Add(friend.id);
				}
				mapping.Add(request.platform, platformArray);
			}
			
			// If we have logged facebook, add facebook friends
			if(InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager.IsLoggedIn())
			{
				// This local shadows the friends field; the dictionary is not touched here.
				JSONNode friends = InstanceManager.SocialPlatfomsManager.GetFriendsIdsAsJSON();
				if(friends!=null)
				{
					mapping.Add(PLATFORM_FACEBOOK_KEY, friends);
				}
			}
			
			request.GetSocialMapping(mapping);
		}
	}

	public void CheatEvent( string _cmd )
	{
		switch(_cmd)
		{
		case("fm.np"):
			Log("Num friends playing = "+GetFriendsPlayingAmount());
			break;
		}
	}
}
