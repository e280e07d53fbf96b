/*
 * Shows the player's faction-war frame: face, nickname, faction, score, and a vertical bar with
 * one reward marker per level, placed by score. Start reads the war from FactionsManager, builds
 * the markers from a hidden template, fills the bar to the user's score and reads the reward
 * multiplier. StartRewardsBarAnimation stores a callback and starts a state machine that Update
 * advances once per frame. When the multiplier is above 1 it first shows a stamp and the doubled
 * amounts. It then climbs the bar one reward at a time, granting and ticking each reward reached,
 * and calls the callback at the end. SetRewards must run before SetRewardBar and the animation,
 * because both read rewardsData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserFrame : MonoBehaviour 
{
	//###############################################################################################
	// SERIALIZABLES
	//###############################################################################################
	
	public UITexture playerFace;
	public UILabel nickNameLabel;
	public UILabel factionLabel;
	public UILabel scoreLabel;
	public UISprite factionSprite;
	public GameObject rewardsAnchor;
	public GameObject rewardTemplate;	
	public UISprite rewardTemplateBonusSprite;
	public UILabel rewardTemplateBonusLabel;
	public UILabel rewardTemplateScoreLabel;
	public GameObject infoRewardGO;
	public GameObject warScoreGO;
	public GameObject packRoomRewardGO;

	public UISprite innerBarSprite;
	public UISprite innerBar2Sprite;

	//###############################################################################################
	// MEMBERS
	//###############################################################################################
		
	float rewardLineHeight;
	float rewardsAreaHeight;
	bool skipAnimation;

	/// <summary>
	/// One entry per reward level, in list order; the code assumes ascending scores, since the last
	/// entry is taken as the maximum.
	/// </summary>
	List<Reward> rewardsData = new List<Reward>();
	struct Reward
	{
		public GameObject go;
		public long score;
		/// <summary>
		/// The marker's height as a fraction of rewardsAreaHeight, also used as the bar fill value
		/// at that reward.
		/// </summary>
		public float axisPercent;
		public string itemSku;
		/// <summary>
		/// False only for roomPackVoucher items.
		/// </summary>
		public bool isCurrency;
	}

	/// <summary>
	/// The faction's reward multiplier; above 1 it adds the doubling stages, and GiveRewardToUser
	/// scales every amount by it.
	/// </summary>
	int multiplier;
	long userScore;

	/// <summary>
	/// Scale applied to fill amounts; at 1 it leaves them unchanged.
	/// </summary>
	float FACTOR = 1f;

	bool animEnabled;
	/// <summary>
	/// Fill fraction that matches userScore, computed by SetRewardBar before FACTOR is applied; the
	/// animated climb stops here.
	/// </summary>
	float barCurrentPercent;
	float barFrom;
	float barTo;
	float barTime;
	long scoreFrom;
	long scoreTo;

	/// <summary>
	/// Seconds spent in the current animation state, reset at each transition.
	/// </summary>
	float barDeltaTime;
	/// <summary>
	/// Index in rewardsData of the reward the bar is climbing toward.
	/// </summary>
	int barStep;
	int doubleStep;

	EBarState barState = EBarState.UP;     

	/// <summary>
	/// States run DOUBLE_STAMP, DOUBLE_PRIZES, INIT, UP, PRIZE, then back to INIT for the next
	/// reward, or on to OVER.
	/// </summary>
	enum EBarState
	{
		DOUBLE_STAMP,
		DOUBLE_PRIZES,
		INIT,
		UP,
		PRIZE,
		OVER
	}

	// CALLBACK
	System.Action callback;

	//###############################################################################################
	// UNITY
	//###############################################################################################
	private void Awake () 
	{
		// Both objects need a BoxCollider; its size gives the marker layout's dimensions.
		rewardsAreaHeight = rewardsAnchor.GetComponent<BoxCollider>().size.y;
		rewardLineHeight = rewardTemplate.GetComponent<BoxCollider>().size.y;

		// Stamp and score counter stay hidden until the animation shows them.
		infoRewardGO.SetActive(false);
		warScoreGO.SetActive(false);
	}
	
	private void Start () 
	{
		skipAnimation = false;
		// SetRewards has to come before SetRewardBar, which looks up the marker data it builds.
		SetPlayerFaction();
		SetNickName(InstanceManager.MyUserData.userName);
		SetRewards(InstanceManager.FactionsManager.UserWar_GetWar().GetRewardsPerUserFaction());
		SetRewardBar(InstanceManager.FactionsManager.UserWar_GetWar().UserScore);
		multiplier = InstanceManager.FactionsManager.UserWar_GetWar().GetRewardsMultiplierPerUserFaction();
		// The true flag finds the label even though infoRewardGO is inactive at this point.
		infoRewardGO.GetComponentInChildren<UILabel>(true).text = "x"+multiplier;
	}

	private void Update ()
	{
		UpdateRewardBarAnim();
	}

	//###############################################################################################
	// PUBLIC
	//###############################################################################################

	public bool IsAnimationRunning()
	{
		return animEnabled;
	}

	/// <summary>
	/// While set, UpdateRewardBarAnim adds 30 seconds per frame once a state's timer is above zero,
	/// so each timed stage ends on its next frame.
	/// </summary>
	public void SkipAnimation()
	{
		skipAnimation = true;
	}

	//###############################################################################################
	// INNER
	//###############################################################################################
	private void SetNickName (string nickName)
	{
		nickNameLabel.text = nickName;
	}
	
	private void SetPlayerFaction ()
	{
		string factionUserSku = InstanceManager.FactionsManager.UserWar_GetWar().UserFactionSku;
		DefinitionNode faction = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", factionUserSku);

		// An unknown faction sku is logged, and the faction label and icon are hidden rather than
		// left showing stale content.
		if (faction == null) 
		{
			FactionsManager.LogError("No faction with sku "+factionUserSku+" found in content");
			factionLabel.gameObject.SetActive(false);
			factionSprite.gameObject.SetActive(false);
		}
		else
		{
            factionLabel.text = Localization.Get(RulesManager.Instance.Factions_GetTidName(faction));
            factionSprite.spriteName = RulesManager.Instance.Factions_GetIconName(faction);
        }
	}
	
	/// <summary>
	/// Needs a non-empty list, because the last entry's score is read as maxScore.
	/// </summary>
	private void SetRewards (List<RulesManager.FactionWarScoreRewardLevel> rewardsPerUserFaction)
	{
		rewardsData.Clear();	

		long maxScore = rewardsPerUserFaction[rewardsPerUserFaction.Count-1].Score;
		
		// The template is active while it is cloned, so the copies start active; it is hidden
		// again at the end.
		rewardTemplate.SetActive(true);
		Vector3 initialPosition = rewardTemplate.transform.localPosition;
		// Height left once each reward has one row; markers spread across it in proportion to
		// score.
		float movingArea = rewardsAreaHeight - rewardLineHeight*rewardsPerUserFaction.Count;

		packRoomRewardGO.SetActive(false);

		for (int i = 0; i < rewardsPerUserFaction.Count; ++i)	
		{			
			Reward reward = new Reward();
			reward.score = rewardsPerUserFaction[i].Score;
			reward.itemSku = rewardsPerUserFaction[i].RewardSku;
			reward.isCurrency = true;

			// Set on the template before it is cloned, so each copy carries its own score text.
			rewardTemplateScoreLabel.text = ""+reward.score;
			
			reward.go = NGUITools.AddChild(rewardsAnchor, rewardTemplate);			
			// The first sprite and label in each copy are treated as its icon and amount.
			UISprite iconSprite= reward.go.GetComponentInChildren<UISprite>();
			UILabel amountLabel= reward.go.GetComponentInChildren<UILabel>();
			DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", rewardsPerUserFaction[i].RewardSku);
			
			// Room pack vouchers hide the icon, show the item's name key through Tid, enable the
			// PackReward child and tint its cercleGroup sprites by the pack's useAction.
			if (itemDef != null && itemDef.Get("type").Equals("roomPackVoucher"))
			{
				reward.isCurrency = false;

				iconSprite.gameObject.SetActive(false);

				amountLabel.Tid = itemDef.Get("tidName");

				Transform go2 = reward.go.transform.FindChild("PackReward");
				if (go2 != null)
				{
					go2.gameObject.SetActive(true);
				}

				go2 = go2 != null ? go2.FindChild("cercleGroup") : null;
				if(go2 != null)
				{
					UISprite[] sprites = go2.gameObject.GetComponentsInChildren<UISprite>();
					foreach(UISprite sprite in sprites)
					{
						sprite.color = GetPackColor(itemDef.Get("useAction"));
					}
				}
			}
			
			// Currency and resource rewards get their icon key and amount text from the item
			// definition.
			if (reward.isCurrency)
			{
				InstanceManager.ResourcesCatalog.SetRewardIcon(iconSprite, GetItemIcon(rewardsPerUserFaction[i].RewardSku));
				InstanceManager.ResourcesCatalog.SetRewardAmount(amountLabel, GetItemDescription(rewardsPerUserFaction[i].RewardSku));
			}			

			// Tick marks stay hidden until the PRIZE state grants the reward.
			UISprite[] spritesToHide = reward.go.GetComponentsInChildren<UISprite>(true);			
			foreach(UISprite sprite in spritesToHide)
			{
				if (sprite.spriteName.Equals("icon_tick"))
				{
					sprite.gameObject.SetActive(false);
				}
			}

			// Half alpha marks a reward not yet reached; SetRewardBar raises reached ones to 1.
			iconSprite.alpha = 0.5f;
			amountLabel.alpha = 0.5f;
		
			// Example: area 500, row 50, scores 100/300/500 give movingArea 350; i=0 gives 50; i=1
			// gives 100+(200/400)*350=275; i=2 gives 150+350=500, so axisPercent is 0.1, 0.55,
			// 1.0.
			float positionDelta = 0f;
			if (i == 0)
			{
				positionDelta = rewardLineHeight;
			}
			else
			{
				positionDelta = (i+1)*rewardLineHeight;			    
				positionDelta+= ( (float)(reward.score - rewardsPerUserFaction[0].Score) / (float)(maxScore - rewardsPerUserFaction[0].Score) )* movingArea;
			}
			
			// Offsets each copy down from the template by the area height minus its delta, so a
			// delta equal to the area height sits at the template's position.
			reward.go.transform.localPosition = initialPosition - new Vector3(0f, rewardsAreaHeight - positionDelta, 0f);

			reward.axisPercent = positionDelta / rewardsAreaHeight;		    
			
			rewardsData.Add(reward);
		}

		// Both bars and the score start empty until SetRewardBar fills them.
		innerBarSprite.fillAmount = 0;
		innerBar2Sprite.fillAmount = 0;
		scoreLabel.text = "";

		rewardTemplate.SetActive(false);
	}

	/// <summary>
	/// Finds the first reward whose score exceeds the user's, then interpolates linearly inside the
	/// segment from the previous marker (or 0 score, 0 fill) up to that marker. Each reward passed
	/// on the way gets full alpha. If the score reaches every reward, the fill stays at 1.
	/// </summary>
	public void SetRewardBar (long score)
	{
		userScore = score;
		scoreLabel.text = ""+score;

		float innerBarSpriteAmount = 1f;
		barCurrentPercent = innerBarSpriteAmount;

		for (int i = 0; i < rewardsData.Count; ++i)	
		{
			if (score < rewardsData[i].score)
			{
				long prevScore = 0;
				float prevPercent = 0f;

				if (i > 0)
				{
					prevScore = rewardsData[i-1].score;
					prevPercent = rewardsData[i-1].axisPercent;
				}

				long tramoScore = rewardsData[i].score - prevScore;
				float tramoPercent = rewardsData[i].axisPercent - prevPercent;
				// Example with the markers above and score 400: the segment is 300 to 500 and 0.55
				// to 1.0; the factor is 0.5, so the fill is 0.55+0.5*0.45=0.775.
				float thisTramoFactor = (float)(score - prevScore) / (float)tramoScore;

				innerBarSpriteAmount = prevPercent + (thisTramoFactor * tramoPercent);

				barCurrentPercent = innerBarSpriteAmount;
				innerBarSpriteAmount*= FACTOR;
				break;
			}
			else
			{
				rewardsData[i].go.GetComponentInChildren<UISprite>().alpha = 1;
				rewardsData[i].go.GetComponentInChildren<UILabel>().alpha = 1;
			}
		}

		innerBarSprite.fillAmount = innerBarSpriteAmount;
		// The second bar is the animated one and starts empty.
		innerBar2Sprite.fillAmount = 0;
	}

	public void SetRewardBarAnim()
	{
		doubleStep = 0;
		barStep = 0;
		barDeltaTime = 0;
		// The doubling stages run only when the multiplier is above 1.
		barState = this.multiplier > 1 ? EBarState.DOUBLE_STAMP : EBarState.INIT;

		animEnabled = true;

		UISceneController.Instance.GetTopUI();
	}

	private void UpdateRewardBarAnim()
	{
		if (animEnabled)
		{
			// The timer must already be positive, so each state plays at least one frame normally
			// before skipping applies.
			if (skipAnimation && barDeltaTime > 0f)
				barDeltaTime += 30f; //fast forward

			switch (barState)
			{
			case EBarState.DOUBLE_STAMP:
				infoRewardGO.SetActive(true);

				// The timer is exactly 0 only on the state's first frame, so the sound plays once.
				if (barDeltaTime == 0f)
				{
					InstanceManager.AudioManager.PlayClip("sfx/Coins_A", 1f);
				}
				// Over 0.6 s the stamp shrinks from scale 6 to 1 while fading in; at 0.3 s, scale
				// is 3.5 and alpha 0.5.
				float scale = 6f - (barDeltaTime/0.6f)*5f;
				float alpha = (barDeltaTime/0.6f);
				if (scale < 1f)
				{	
					scale = 1f;
				}
				
				infoRewardGO.transform.localScale = new Vector3(scale, scale, 1);
				infoRewardGO.GetComponent<UIWidget>().alpha = alpha;
				
				// The timer grows after the frame is drawn, so each frame shows the previous
				// frame's progress.
				if ((barDeltaTime += Time.deltaTime) > 0.6f)
				{
					InstanceManager.AudioManager.PlayClip("sfx/Tienda_Flash", 1f);
					barDeltaTime = 0;
					barState = EBarState.DOUBLE_PRIZES;
				}			

				break;
			// For 2 s, each currency label counts up from its base amount to twice that amount,
			// turns orange and shrinks from scale 1.6 to 1; with base 100, at 1 s the label shows
			// 150 at scale 1.1.
			case EBarState.DOUBLE_PRIZES:
				
				doubleStep = 0;
				for (int i = 0; i < rewardsData.Count; ++i)	
				{							
					long currentScore1 = 0;
					Reward reward0 = rewardsData[doubleStep];
					// The base amount is the item's useAction parsed as a number; if it does not
					// parse, the value is 0.
					long.TryParse(GetItemDescription(reward0.itemSku), out currentScore1);

					long currentScore2 = (currentScore1*2);

					// Clamping at 2 makes the interpolation stop exactly at the doubled amount.
					if (barDeltaTime > 2)
					{
						barDeltaTime = 2;
					}

					long newScore = (long)((barDeltaTime/2)*(currentScore2 - currentScore1));

					Reward reward = rewardsData[doubleStep];

					UILabel amountLabel= reward.go.GetComponentInChildren<UILabel>();
					if (reward.isCurrency)
					{					
						amountLabel.text = ""+ ( currentScore1 + newScore);
					}
					amountLabel.color = new Color(235/255f, 157/255f, 56/255f);  

					float scale2 = 1.6f - (barDeltaTime/2)*0.6f;
					amountLabel.transform.localScale = new Vector3(scale2, scale2, 1);

					doubleStep++;
				}
				
				// Once 2 s have passed, currency labels get the exact doubled value, and other
				// rewards show "(x2) " before their localized name.
				if ((barDeltaTime += Time.deltaTime) >= 2)
				{
					doubleStep = 0;
					for (int i = 0; i < rewardsData.Count; ++i)	
					{										
						Reward reward = rewardsData[doubleStep];						
						UILabel amountLabel= reward.go.GetComponentInChildren<UILabel>();
						
						if (reward.isCurrency)
						{
							long currentScore = 0;
							Reward reward2 = rewardsData[doubleStep];
							long.TryParse(GetItemDescription(reward2.itemSku), out currentScore);
							long aux = currentScore*2;

							amountLabel.text = ""+ aux;
						}
						else
						{
							if (barDeltaTime >= 1f)
							{
								Reward reward2 = rewardsData[doubleStep];
								amountLabel.text = "(x2) "+Localization.Get(GetItemDescription(reward2.itemSku));
							}
						}

						doubleStep++;
					}
					
					barDeltaTime = 0;
					
					// Fades the stamp out over 0.6 s while the bar stages begin.
					TweenAlpha.Begin(infoRewardGO, 0.6f, 0);
					
					barDeltaTime = 0f;
					barState = EBarState.INIT;
				}
				break;
			case EBarState.INIT:
				
				// Waits 0.3 s before the first segment only; later segments start on the next
				// frame.
				if ((barDeltaTime += Time.deltaTime) > (barStep == 0 ? 0.3f : 0f))
				{
					infoRewardGO.SetActive(false);				
					warScoreGO.SetActive(true);
					if (barStep == 0)
					{
						// The second label under warScoreGO is the animated score counter.
						warScoreGO.GetComponentsInChildren<UILabel>()[1].text = "0";
					}
					
					// A segment runs from the previous marker (or 0) up to the current one; if the
					// user's fill is below that marker, the segment ends at barCurrentPercent and
					// userScore.
					barFrom = (barStep == 0)?0f:rewardsData[barStep-1].axisPercent;
					barTo = rewardsData[barStep].axisPercent;
					scoreFrom = (barStep == 0)?0:rewardsData[barStep-1].score;
					scoreTo = rewardsData[barStep].score;
					
					if (barTo > barCurrentPercent)
					{
						barTo = barCurrentPercent;
						scoreTo = userScore;
					}
					
					// Every segment takes 0.7 s.
					barTime = 0.7f;
					barDeltaTime = 0f;
					barState = EBarState.UP;
				}
				break;
			case EBarState.UP:
				bool finished = false;
				if ((barDeltaTime += Time.deltaTime) > barTime)
				{
					barDeltaTime = barTime;
					finished = true;
				}
				
				// Linear interpolation over barTime; from 0.1 to 0.55, at 0.35 s the fill is
				// 0.325.
				innerBar2Sprite.fillAmount  = (( barDeltaTime/barTime)*(barTo - barFrom) + barFrom)*FACTOR;
				warScoreGO.GetComponentsInChildren<UILabel>()[1].text = ""+(long)(( barDeltaTime/barTime)*(scoreTo - scoreFrom) + scoreFrom);
				
				if (finished)
				{
					barDeltaTime = 0;
					
					// A reward counts as reached only if the user's score is at least its
					// threshold; otherwise the bar stopped short of it and the animation ends.
					if (userScore >= rewardsData[barStep].score)
					{					
						DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", rewardsData[barStep].itemSku);

						if (itemDef != null)
						{							
							InstanceManager.MetricsManager.PlayerGainOrLostItem(rewardsData[barStep].itemSku, MetricsManager.EItemAction.faction_war);
							
							// Non-currency rewards grant one unit; currency rewards grant their
							// parsed useAction amount.
							int amount = 1;
	
							if (rewardsData[barStep].isCurrency)
							{
								int.TryParse(GetItemDescription(rewardsData[barStep].itemSku), out amount);
							}
							
							// The marker's icon object serves as the start point for the currency
							// effect.
							GiveRewardToUser(barStep, RulesManager.Instance.Items_GetEItemType(itemDef), amount, rewardsData[barStep].go.transform.GetComponentInChildren<UISprite>().gameObject);
						}

						// Markers are enlarged during PRIZE and restored when it ends.
						rewardsData[barStep].go.transform.GetComponentInChildren<UISprite>().transform.localScale = new Vector2(1.5f, 1.5f);
						rewardsData[barStep].go.transform.GetComponentInChildren<UILabel>().transform.localScale = new Vector2(1.5f, 1.5f);


						Transform go21 = rewardsData[barStep].go.transform.FindChild("PackReward");
						if (go21 != null)
						{
							go21.localScale = new Vector2(1.5f, 1.5f);
						}

						
						barState = EBarState.PRIZE;
					}					
					else
					{	
						barState = EBarState.OVER;
					}

				}
				break;
			case EBarState.PRIZE:
				// Holds the enlarged marker for 1.5 s, then restores its scale, shows its tick and
				// moves to the next reward, ending after the last one.
				if ((barDeltaTime += Time.deltaTime) > 1.5f)
				{				

					rewardsData[barStep].go.transform.GetComponentInChildren<UISprite>().transform.localScale = new Vector2(1, 1);	
					rewardsData[barStep].go.transform.GetComponentInChildren<UILabel>().transform.localScale = new Vector2(1, 1);
					Transform go21 = rewardsData[barStep].go.transform.FindChild("PackReward");
					if (go21 != null)
					{
						go21.localScale = new Vector2(1, 1);
					}

					UISprite[] spritesToShow = rewardsData[barStep].go.GetComponentsInChildren<UISprite>(true);			
					foreach(UISprite sprite in spritesToShow)
					{
						if (sprite.spriteName.Equals("icon_tick"))
						{
							sprite.gameObject.SetActive(true);
						}
					}

					if ((barStep+=1) >= rewardsData.Count)
					{
						barState = EBarState.OVER;
					}
					else
					{
						barDeltaTime = 0f;
						barState = EBarState.INIT;
					}
				}
				break;
			case EBarState.OVER:
				// Clearing the flag stops further updates, so the callback fires only once.
				animEnabled = false;				

				if (callback != null)
				{
					callback();
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// If social platforms are in use, loads the picture from Facebook or Weibo when logged in and
	/// subscribes OnFacebookLogin to that platform's login event to load it later. In a
	/// Facebook-source build it also downloads the login platform's picture URL; every path ends in
	/// MyPictureCallback.
	/// </summary>
	private void SetPlayerPicture ()
	{
		if (InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager != null)
		{	
			if (InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{				
				if (InstanceManager.SocialPlatfomsManager.FacebookManager.IsLoggedIn()) 
				{
					InstanceManager.SocialPlatfomsManager.FacebookManager.LoadPictureAPI(FacebookManager.GetPictureURL("me", 64, 64), MyPictureCallback);
				}

				// Subscribes whether or not the user is already logged in.
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin += OnFacebookLogin;
			}
			else
			{
				if (InstanceManager.SocialPlatfomsManager.WeiboManager.IsLoggedIn)
				{
					InstanceManager.SocialPlatfomsManager.LoadPictureURL(InstanceManager.SocialPlatfomsManager.WeiboManager.GetUserProfile().pictureUrl, MyPictureCallback);
				}

				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed += OnFacebookLogin;
			}
			
		} // ONLY IF USING_SOCIAL_PLATFORM
		
		// FB build => esto es por si este juego es la API del FB
		if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			string pictureURL = LoginPlatform.Instance.GetUserPictureURL();
			
			if (!string.IsNullOrEmpty(pictureURL)) 
			{				
				MyUtils.DownloadImage(pictureURL, MyPictureCallback);
			}
		}
		
	}

	/// <summary>
	/// Handler for both the Facebook and the Weibo login events; it repeats the same platform check
	/// before loading.
	/// </summary>
	private void OnFacebookLogin ()
	{
		if (InstanceManager.SocialPlatfomsManager.isUsingFacebook())
		{		
			if (InstanceManager.SocialPlatfomsManager.FacebookManager.IsLoggedIn()) 
			{
				InstanceManager.SocialPlatfomsManager.FacebookManager.LoadPictureAPI(FacebookManager.GetPictureURL("me", 64, 64), MyPictureCallback);
			}
		}
		else
		{
			if (InstanceManager.SocialPlatfomsManager.WeiboManager.IsLoggedIn)
			{				
				InstanceManager.SocialPlatfomsManager.LoadPictureURL(InstanceManager.SocialPlatfomsManager.WeiboManager.GetUserProfile().pictureUrl, MyPictureCallback);
			}
		}
	}
	
	private void MyPictureCallback (Texture texture)
	{
		Debug.Log("Profile picture load successed");
		playerFace.mainTexture = texture;
	}

	/// <summary>
	/// Maps an item's type to a short icon key; an empty sku, a missing definition or any other
	/// type gives an empty string.
	/// </summary>
	private string GetItemIcon(string itemSku)
	{
		if (!string.IsNullOrEmpty(itemSku))
		{
			DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);

			if (itemDef != null)
			{
				string itemType = itemDef.Get("type");

				switch(itemType)
				{
				case "soft_currency":
					return "sc";
				case "premium_currency":
					return "pc";
				case "R_1":
					return "r1";
				case "R_2":
					return "r2";
				case "R_3":
					return "r3";
				}
			}			
		}

		return string.Empty;
	}

	/// <summary>
	/// For currencies and resources, returns useAction, which callers parse as the amount. For
	/// ships and rooms, returns the localized name of the linked definition. For vouchers, returns
	/// the unlocalized tidName key. All other cases return an empty string.
	/// </summary>
	private string GetItemDescription(string itemSku)
	{
		string description = string.Empty;
		
		if (!string.IsNullOrEmpty(itemSku))
		{
			DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);

			if (itemDef != null)
			{
				string itemType = itemDef.Get("type");
				switch (itemType)
				{
				case "premium_currency":
				case "soft_currency":
				case "R_1":
				case "R_2":
				case "R_3":
					description = itemDef.Get("useAction");
					break;
				case "ship":
				{
					string sku = itemDef.Get("useAction");
					DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", sku);
					description = Localization.Get(definition.Get("tidName"));
					break;
				}
				case "room":
				{
					string sku = itemDef.Get("useAction");
					DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", sku);
					description = Localization.Get(definition.Get("tidName"));
					break;
				}
				case "roomPackVoucher":
					description = itemDef.Get("tidName");
					break;
				}
			}
		}
		
		return description;
	}

	/// <summary>
	/// Tint for a room pack marker, chosen by its useAction; other values fall back to a colour
	/// built with all components 255.
	/// </summary>
	Color GetPackColor(string pack)
	{
		switch(pack)
		{
		case "room_pack_1":
			return MyUtils.HexToColor("d7a16c");
		case "room_pack_2":
			return MyUtils.HexToColor("8dad41");
		case "room_pack_3":
			return MyUtils.HexToColor("4a9cb0");
		case "room_pack_4":
			return MyUtils.HexToColor("f87718");
		}

		return new Color(255, 255, 255);
	}
	
	/*************************************************************/
	/************** REWARDS *************************************/
	/***********************************************************/

	private void GiveRewardToUser(int rewardIndex, RulesManager.EItemType itemType, int amount, GameObject pivot)
	{		
		amount*= this.multiplier;

		InstanceManager.FactionsManager.UserWar_CollectRewardById(rewardIndex, false);

		Debug.Log("GiveReward: "+rewardIndex+" / "+itemType+" / "+amount);
		switch (itemType)
		{
		case RulesManager.EItemType.SOFT_CURRENCY:
			UISceneController.Instance.PlayCurrencies("sc", amount, pivot.transform.position, true);
			
			InstanceManager.MetricsManager.PlayerGainCurrency(false, amount, MetricsManager.EGainCurrency.faction_war);
			
			break;
		case RulesManager.EItemType.PREMIUM_CURRENCY:
			UISceneController.Instance.PlayCurrencies("pc", amount, pivot.transform.position, true);

			InstanceManager.MetricsManager.PlayerGainCurrency(true, amount, MetricsManager.EGainCurrency.faction_war);
			
			break;
		case RulesManager.EItemType.R_1:
			InstanceManager.FastNotificationsManager.Launch_ResourceObtained_R1(amount);
			InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R1, amount, MetricsManager.EGainCurrency.faction_war);
			InstanceManager.AudioManager.PlayClip("sfx/Comprar_PowerCells_D", 1f);
			break;
			
		case RulesManager.EItemType.R_2:
			InstanceManager.FastNotificationsManager.Launch_ResourceObtained_R2(amount);
			InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R2, amount, MetricsManager.EGainCurrency.faction_war);
			InstanceManager.AudioManager.PlayClip("sfx/Comprar_PowerCells_D", 1f);
			break;
			
		case RulesManager.EItemType.R_3:
			InstanceManager.FastNotificationsManager.Launch_ResourceObtained_R3(amount);
			InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R3, amount, MetricsManager.EGainCurrency.faction_war);
			InstanceManager.AudioManager.PlayClip("sfx/Comprar_PowerCells_D", 1f);
			break;
		case RulesManager.EItemType.ROOM_PACK_VOUCHER:
			
			InstanceManager.FastNotificationsManager.Launch_RoomPackVoucherObtained(amount);
			
			InstanceManager.AudioManager.PlayClip("sfx/Comprar_PowerCells_D", 1f);
			break;
		}
	}
	
	public void StartRewardsBarAnimation(System.Action onRewardsBarAnimationOver)
	{
		// The callback is stored before starting, so the OVER state can find it.
		callback = onRewardsBarAnimationOver;
		SetRewardBarAnim();
	}
}
