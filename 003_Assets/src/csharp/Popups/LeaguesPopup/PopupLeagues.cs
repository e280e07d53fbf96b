/*
 * Drives a Unity popup that shows one league screen at a time: the list of all leagues, the
 * current league's ranking, a join or promotion/demotion reveal, a season-end result with or
 * without a top-three reward, or a maintenance page. Each Populate_ method first hides every
 * screen body through CleanScreenBody, fills one body from league and season definitions and sets
 * currentScreen. Update then advances a frame-driven animation for the ranking or reveal screen,
 * with animPart, animTimeLeft and animTimeTotal as the shared step state. Static ranking backups
 * outlive the instance, so the next ranking shown can slide the player's row from its old index to
 * its new one. Populate_PromotionUp, Populate_LeaguesInfo and SkipScrollRankingPosition clear
 * those backups to skip that slide.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupLeagues : MonoBehaviour
{
	/// <summary>
	/// Screen currently filled; Update reads it to choose which animation to step, and it stays
	/// NONE until a Populate_ method runs.
	/// </summary>
	private enum EScreen
	{
		NONE,
		SHOW_LEAGUES,
		JOIN_LEAGUE,
		RANKING,
		PROMOTION,
		SEASON_END,
	}
	
	private bool debug = false;
	private EScreen currentScreen = EScreen.NONE;

	public GameObject league001Prefab = null;
	public GameObject league002Prefab = null;
	public GameObject league003Prefab = null;
	public GameObject league004Prefab = null;
	public GameObject league005Prefab = null;

	/// <summary>
	/// Static, so it is shared by every instance; each Awake overwrites the five entries with its
	/// own prefabs. Indexing it with an iconName that is not one of the five keys throws
	/// KeyNotFoundException.
	/// </summary>
	public static Dictionary<string, GameObject> mapSpriteNameToPrefab = new Dictionary<string, GameObject>();

	public GameObject mainLeaguesInfoGO = null;
	public VALLARAButton mainLeaguesInfoFightButton = null;
	public GameObject mainLeaguesRankingGO = null;
	public VALLARAButton mainLeaguesRankingFightButton = null;
	public GameObject mainPromotionUpGO = null;
	public GameObject mainConditionsGO = null;
	public GameObject mainSessionEndGO = null;
	public GameObject mainSessionEndWithRewardGO = null;
	public GameObject mainMaintenanceGO = null;

	public GameObject leaguesInfoWidgetsGO = null;
	public GameObject leaguesInfoWidgetPrefab = null;
	public GameObject rankingScrollGO = null;
	public GameObject rankingGridGO = null;
	public GameObject rankingLineGO = null;
	public GameObject leagueIconGO = null;
	public UILabel leagueNameLabel = null;
	public UILabel leagueBonusLabel = null;
	public UISprite leagueBonusSprite = null;
	public GameObject nextLeagueIconGO = null;
	public UILabel nextLeagueNameLabel = null;
	public UILabel nextLeagueBonusLabel = null;
	public GameObject nextLeagueBoxGO = null;
	public UILabel leagueTimeLeftLabel = null;
	public UILabel nextLeagueEloNeededForPromoLabel = null;
	public GameObject leagueConditionsAnchorGO = null;
	/// <summary>
	/// Own row versus other players' rows in the ranking; the name and background colours are
	/// chosen per row by uid.
	/// </summary>
	static Color myNameColor = new Color(1f, 1f, 1f); // hexa FFFFFF
	static Color othersNameColor = new Color(1f, 177f/255f, 0f); // hexa FFB100
	static Color myBackColor = new Color(19f/255f, 44f/255f, 46f/255f); // hexa 132C2E
	static Color othersBackColor = new Color(54f/255f, 49f/255f, 50f/255f); // hexa 363132
	/// <summary>
	/// Server-time moment when the current league ends. Zero means unknown, and then
	/// UpdateLeagueTimeLeft shows the ranking fight button instead of a countdown; CleanScreenBody
	/// resets it to zero.
	/// </summary>
	private double leagueTimeOver = 0;
	/// <summary>
	/// Zero-based row of the local user in the last ranking built; it keeps its previous value if
	/// the user is not in the list.
	/// </summary>
	private int myRankingIndex = 0;
	private int myOldRankingIndex = 0;
	private long myOldRankingScore = 0;
	/// <summary>
	/// Index and score from the previous Populate_Ranking, kept across instances; -1 marks that
	/// there is nothing to animate from.
	/// </summary>
	private static int myPreviousRankingIndexBackup = -1;
	private static long myPreviousRankingScoreBackup = -1;
	static Color positionArrowColorUp = new Color(110f/255f, 174f/255f, 167f/255f); // hexa 6EAEA7
	static Color positionArrowColorDown = new Color(173f/255f, 62f/255f, 7f/255f); // hexa AD3E07

	public UILabel sessionEndTitleLabel = null;
	public GameObject sessionEndLeagueIconGO = null;
	public UILabel sessionEndPositionLabel = null;
	public UILabel sessionEndScoreLabel = null;
	public UILabel sessionEndRewardTop1Label = null;
	public UILabel sessionEndRewardTop2Label = null;
	public UILabel sessionEndRewardTop3Label = null;
	public UISprite sessionEndRewardTop1Sprite = null;
	public UISprite sessionEndRewardTop2Sprite = null;
	public UISprite sessionEndRewardTop3Sprite = null;
	public UILabel sessionEndWithRewardTitleLabel = null;
	public GameObject sessionEndWithRewardLeagueIconGO = null;
	public UILabel sessionEndWithRewardPositionLabel = null;
	public UILabel sessionEndWithRewardScoreLabel = null;
	public UILabel sessionEndWithRewardLabel = null;
	public UISprite sessionEndWithRewardSprite = null;
	public UISprite sessionEndWithRewardDetail1Sprite = null;
	public UISprite sessionEndWithRewardDetail2Sprite = null;

	public UILabel promotionUpTitleLabel = null;
	public GameObject promotionUpLeagueIconGO = null;
	public UILabel promotionUpLeagueNameLabel = null;
	public UILabel promotionUpBonusDescLabel = null;
	public UILabel promotionUpBonusLabel = null;
	public UISprite promotionUpBonusSprite = null;
	public UILabel promotionUpTextLabel = null;

	/// <summary>
	/// Grace timer of 5 seconds that starts once the league time reaches zero; -1 means it is not
	/// running. The count caps how many refresh requests this component can make, and only Awake
	/// restores it.
	/// </summary>
	private float antiInfiniteRefreshTimeLeft = -1;
	private int antiInfiniteRefreshCount = 3;

	/// <summary>
	/// Set by OnRefreshNeeded and never cleared here, so further refreshes do nothing until other
	/// code resets it.
	/// </summary>
	public bool forceReload = false;

	private EventDelegate.Callback onFightBtn = null;
	private Tween positionTween = null;
	/// <summary>
	/// Last position number shown on the moving ranking row; -1 keeps the first animated frame from
	/// pulsing the label.
	/// </summary>
	private int previousPosition = -1;

	/// <summary>
	/// Current step of whichever animation is running; -1 means none, and a value past the last
	/// case makes the switch do nothing.
	/// </summary>
	private int animPart = -1;
	private float animTimeTotal = -1;
	private float animTimeLeft = -1;

	/// <summary>
	/// Registers the prefabs under the icon names that league definitions use, hides the ranking
	/// line template so only its clones show, and restores the refresh budget.
	/// </summary>
	void Awake ()
	{
		mapSpriteNameToPrefab["icon_league_001"] = league001Prefab;
		mapSpriteNameToPrefab["icon_league_002"] = league002Prefab;
		mapSpriteNameToPrefab["icon_league_003"] = league003Prefab;
		mapSpriteNameToPrefab["icon_league_004"] = league004Prefab;
		mapSpriteNameToPrefab["icon_league_005"] = league005Prefab;

		rankingLineGO.SetActive(false);
		CleanScreenBody();

		antiInfiniteRefreshCount = 3;
	}

	/// <summary>
	/// The join and promotion screens share one reveal animation; the other screens have no
	/// per-frame work.
	/// </summary>
	void Update()
	{
		if (currentScreen == EScreen.JOIN_LEAGUE || currentScreen == EScreen.PROMOTION) {
			UpdateTabPromotionUp();
		} else if (currentScreen == EScreen.RANKING) {
			UpdateTabRanking();
		}
	}

	/// <summary>
	/// Hides every screen body so that exactly one can be shown next, and drops the known end time
	/// so a stale countdown is not shown.
	/// </summary>
	private void CleanScreenBody()
	{
		mainLeaguesInfoGO.SetActive(false);
		mainLeaguesRankingGO.SetActive(false);
		mainPromotionUpGO.SetActive(false);
		mainConditionsGO.SetActive(false);
		mainSessionEndGO.SetActive(false);
		mainSessionEndWithRewardGO.SetActive(false);
		mainMaintenanceGO.SetActive(false);

		leagueTimeOver = 0;
	}

	public void SetOnFightBtn(EventDelegate.Callback _onFightBtn)
	{
		onFightBtn = _onFightBtn;
	}

	/// <summary>
	/// Only acts while the manager is in FIGHTING_IN_A_LEAGUE. Example: 90000 seconds left is over
	/// one day, so the label gets the day counter with 90000/86400 cast to 1; 3600 seconds left
	/// goes through formatTime instead.
	/// </summary>
	public void UpdateLeagueTimeLeft()
	{
		if (InstanceManager.LeaguesManager.GetState() == LeaguesManager.EState.FIGHTING_IN_A_LEAGUE)
		{
			if (leagueTimeOver != 0)
			{
				float timeLeft = (float)(leagueTimeOver - InstanceManager.RequestNetwork.GetServerTime());
				timeLeft = Mathf.Max(0.0f, timeLeft);
				if (timeLeft > 86400) // One day
				{
					leagueTimeLeftLabel.text = Localization.Get("TID_GENERAL_DAYS_COUNTER", new string[] { string.Empty + (int)(timeLeft / 86400) });
				}
				else
				{
					leagueTimeLeftLabel.text = MyUtils.formatTime(timeLeft, 3, false);
				}

				// After expiry, the first call arms the timer at 5 seconds and each later call
				// subtracts the frame's deltaTime. When the timer runs out and budget remains, a
				// refresh is requested. With a budget of 3, this component asks at most three
				// times, and OnRefreshNeeded itself ignores calls once forceReload is set.
				if (timeLeft <= 0)
				{
					if (antiInfiniteRefreshTimeLeft < 0)
					{
						antiInfiniteRefreshTimeLeft = 5;
					}
					else
					{
						antiInfiniteRefreshTimeLeft -= Time.deltaTime;
					}

					if (antiInfiniteRefreshTimeLeft <= 0)
					{
                        antiInfiniteRefreshTimeLeft = -1;
						if (antiInfiniteRefreshCount > 0)
						{
							if (--antiInfiniteRefreshCount >= 0)
							{
								OnRefreshNeeded();
							}
						}
					}
				}
			}
			else
			{
				// With no end time known, the fight button is offered instead of a countdown.
				mainLeaguesRankingFightButton.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Rebuilds the ranking screen from leagueData: a header for the current league, an optional
	/// box for the next league, then one line per user. It then centres the local user's row and
	/// decides whether UpdateTabRanking should animate the move from the previous ranking.
	/// </summary>
	public void Populate_Ranking(LeaguesManager.LeagueData leagueData)
	{
		CleanScreenBody();
		mainLeaguesRankingGO.SetActive(true);

		// New data gets a fresh 5-second grace period before any refresh is requested.
		antiInfiniteRefreshTimeLeft = -1;

		NGUITools.DestroyAllChildren(rankingGridGO.transform);

		// header
		DefinitionNode currentLeagueDef = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", leagueData.leagueSku);
		leagueNameLabel.text = Localization.Get("TID_GENERAL_LEAGUE_SPECIFIC", new string[]{Localization.Get(currentLeagueDef.Get("tidName"))});
		leagueNameLabel.color = GetLeagueLabelColor(leagueData.leagueSku);
		NGUITools.DestroyAllChildren(leagueIconGO.transform);
		// The icon prefab is looked up by the definition's iconName, so an unregistered name
		// throws here.
		NGUITools.AddChild(leagueIconGO, mapSpriteNameToPrefab[currentLeagueDef.Get("iconName")]);
		leagueIconGO.transform.localScale = new Vector2(0.8f, 0.8f);
		InstanceManager.ResourcesCatalog.SetReward(leagueBonusSprite, leagueBonusLabel, currentLeagueDef.Get("leagueBonus"));

		leagueTimeOver = leagueData.timeOver;
		UpdateLeagueTimeLeft();

		// A null next sku means there is no league to be promoted into, so the next-league box is
		// hidden.
		if (leagueData.nextLeagueSku != null)
		{
			DefinitionNode nextLeagueDef = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", leagueData.nextLeagueSku);
			nextLeagueNameLabel.text = Localization.Get("TID_GENERAL_LEAGUE_SPECIFIC", new string[]{Localization.Get(nextLeagueDef.Get("tidName"))});
			nextLeagueNameLabel.color = GetLeagueLabelColor(leagueData.nextLeagueSku);
			NGUITools.DestroyAllChildren(nextLeagueIconGO.transform);
			NGUITools.AddChild(nextLeagueIconGO, mapSpriteNameToPrefab[nextLeagueDef.Get("iconName")]);
			nextLeagueIconGO.transform.localScale = new Vector2(0.7f, 0.7f);
			nextLeagueEloNeededForPromoLabel.text = string.Empty + InstanceManager.LeaguesManager.GetAmountOfScoreNeededToPromote(leagueData.nextLeagueSku);
			nextLeagueBoxGO.SetActive(true);
		}
		else
		{
			nextLeagueBoxGO.SetActive(false);
		}

		// lines
		for (int i = 0; i < leagueData.usersDataList.Count; ++i)
		{
			LeaguesManager.LeagueUserData userData = leagueData.usersDataList[i];

			GameObject instGO = NGUITools.AddChild(rankingGridGO, rankingLineGO);
			LeaguesLineWidget line = (LeaguesLineWidget)instGO.GetComponent<LeaguesLineWidget>();
			// A clone without a LeaguesLineWidget is shown as it is, with no data filled in.
			if (line == null)
			{
				instGO.SetActive(true);
				continue;
			}

			line.positionLabel.text = userData.position + ".";

			// Position Delta
			if (userData.positionDelta == 0)
			{
				line.positionDeltaLabel.text = string.Empty;
				line.positionArrowSprite.spriteName = "icon_equal";
				line.positionArrowSprite.color = positionArrowColorUp;
				line.positionArrowSprite.flip = UIBasicSprite.Flip.Nothing;
			}
			else
			{
				line.positionDeltaLabel.text = string.Empty + Mathf.Abs(userData.positionDelta);
				line.positionArrowSprite.spriteName = "icon_up";
				if (userData.positionDelta < 0)
				{
					line.positionDeltaLabel.color = positionArrowColorUp;
					line.positionArrowSprite.color = positionArrowColorUp;
					line.positionArrowSprite.flip = UIBasicSprite.Flip.Nothing;
				}
				else
				{
					line.positionDeltaLabel.color = positionArrowColorDown;
					line.positionArrowSprite.color = positionArrowColorDown;
					line.positionArrowSprite.flip = UIBasicSprite.Flip.Vertically;
				}
			}

			line.nameLabel.text = userData.name;
			line.mostUsedShipLabel.Tid = RulesManager.Instance.GetShipTidNameByShipType(userData.mostUsedShip);

			line.countryFlagTexture.enabled = false;
			Texture2D flagTexture = MyUtils.GetFlagTexture(userData.countryCode);
			if (flagTexture != null)
			{
				line.countryFlagTexture.enabled = true;
				line.countryFlagTexture.mainTexture = flagTexture;
				line.countryFlagTexture.MakePixelPerfect();
			}

			line.battleWinsLabel.text = string.Empty + userData.battlesWins;
			// battlesDone is a float, so the ratio divides in floating point. Example: 7 wins and
			// 3 losses gives 700/10 = 70 and shows "70%". With no battles, "0%" is shown and the
			// division is never reached.
			float battlesDone = userData.battlesWins + userData.battlesLoss;
			line.battleWinsRatioLabel.text = battlesDone > 0 ? ((userData.battlesWins * 100) / battlesDone).ToString("0") + "%" : "0%";
			line.rankingPointsLabel.text = string.Empty + userData.score;

			// background and name color differ if the player is me or another
			if (InstanceManager.RequestNetwork.i_uid != userData.uid)
			{
				line.backgroundSprite.color = othersBackColor;
				switch (i)
				{
				case 0: line.backgroundSprite.alpha = 0.4f; break;
				case 1: line.backgroundSprite.alpha = 0.3f; break;
				case 2: line.backgroundSprite.alpha = 0.15f; break;
				default: line.backgroundSprite.alpha = 0f; break;
				}

				line.nameLabel.color = othersNameColor;
			}
			else
			{
				// Remembered for centring the scroll view and for the slide animation.
				myRankingIndex = i;
				line.backgroundSprite.color = myBackColor;
				line.nameLabel.color = myNameColor;
				line.nameLabel.text = InstanceManager.MyUserData.userName;
			}

			instGO.SetActive(true);
		}

		// The view is scrolled so the user's row sits mid-panel: index*cellHeight - (panelHeight -
		// cellHeight)/2. Example: index 10, cell 80, panel 400 gives 800 - 160 = 640. Index 1
		// gives 80 - 160 < 0, so the view stays at the top.
		UIGrid grid = rankingGridGO.GetComponent<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();

			UIPanel panel = (UIPanel)rankingScrollGO.GetComponent<UIPanel>();
			UIScrollView scrollView = (UIScrollView)rankingScrollGO.GetComponent<UIScrollView>();
			if (panel != null && scrollView != null)
			{
				scrollView.ResetPosition();
				float position = myRankingIndex * grid.cellHeight - (panel.height - grid.cellHeight) / 2f;
				if (position > 0f)
				{
					scrollView.MoveRelative(Vector3.up * position);
				}
			}
		}

		leagueConditionsAnchorGO.transform.localPosition = new Vector3(0f,0f);
		EnableConditions(leagueConditionsAnchorGO, false);

		currentScreen = EScreen.RANKING;

		// With this if we check for animPart if we should start the animation
		if (myPreviousRankingIndexBackup < 0 || myPreviousRankingIndexBackup == myRankingIndex) // Skip animation
		{
			animPart = -1;
		}
		else // We start the scroll-animation
		{
			animPart = 0;
		}
		myOldRankingIndex = myPreviousRankingIndexBackup;
		myOldRankingScore = myPreviousRankingScoreBackup;
		myPreviousRankingIndexBackup = myRankingIndex;
		myPreviousRankingScoreBackup = leagueData.myScore;
		if (debug) {	Debug.Log("[LeaguesRanking] " + myOldRankingIndex + " >> " + myRankingIndex);	}
		// Clears the position pulse so that a tween from an earlier ranking is not restarted.
		previousPosition = -1;
		positionTween = null;
	}

	/// <summary>
	/// Re-reads the grid children each frame. Step 0 raises the moving row's widgets by 15 depth so
	/// they draw over the rows they cross, and lays the rows out as they were before. Step 1 holds
	/// that old layout for one second, re-applying it every frame. Step 2 runs the layout from old
	/// to new.
	/// </summary>
	private void UpdateTabRanking()
	{
		int linesCount = rankingGridGO.transform.childCount;
		GameObject[] lines = new GameObject[linesCount];
		for (int i = 0; i < linesCount; i++)
		{
			lines[i] = rankingGridGO.transform.GetChild(i).gameObject;
		}

		switch (animPart) {
		case 0:
			// Set depth and reorder
			UISprite[] sprites = lines[myRankingIndex].transform.gameObject.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites) {
				sprite.depth += 15;
			}
			UILabel[] labels = lines[myRankingIndex].transform.gameObject.GetComponentsInChildren<UILabel>();
			foreach (UILabel label in labels) {
				label.depth += 15;
			}
			
			// Update positions manually
			UpdateRankingPositionAnimation(lines, 1f, myRankingIndex, myOldRankingIndex);
			// Next!
			animPart++;
			animTimeTotal = animTimeLeft = 1f;
			break;
		case 1:
			// Fake 1 second counter that starts as soon as the grid starts to reposition itself.
			// When it ends, we start the real animation.
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);
			// Update positions manually
			UpdateRankingPositionAnimation(lines, 1f, myRankingIndex, myOldRankingIndex);
			
			if (animTimeLeft <= 0) {
				// The more rows we want to scroll, the longer it takes
				int SCROLL_PER_SECOND = 10;
				// Integer division makes the extra time jump in whole multiples of 3 seconds, and
				// the total is capped at 3. Example: 5 rows gives 5/10 = 0, so the slide lasts 1
				// second; 25 rows gives 2*3 = 6, so 1 + 6 is cut to 3 seconds.
				int rowsToScroll = Mathf.Abs(myRankingIndex-myOldRankingIndex);
				float maxTime = 3f;
				float scrollBonusTime = (rowsToScroll / SCROLL_PER_SECOND) * maxTime;
				
				// Next!
				animTimeTotal = animTimeLeft = Mathf.Min(1f + scrollBonusTime, maxTime);
				animPart++;
			}
			break;
		case 2:
			// Render a frame showing the past positions and points of the players

			// Update counters
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);

			// Change the positions
			UpdateRankingPositionAnimation(lines, animTimeLeft/animTimeTotal, myRankingIndex, myOldRankingIndex);

			if (animTimeLeft <= 0) {
				animPart++;
			}
			break;
		}
	}

	// if a is before b
	public bool IsBetween(int a, int b, int c)
	{
		return b>a ? c>a && c<b : c>b && c<a;
	}

	/// <summary>
	/// step 1 draws the old layout and step 0 the final one. The user's row moves across the whole
	/// gap, the rows between it and its old slot shift by one cell, and the scroll view follows the
	/// user's row.
	/// </summary>
	void UpdateRankingPositionAnimation(GameObject[] lines, float step, int indexNow, int indexOld)
	{
		step = Mathf.Max(0f, Mathf.Min(1f, step));
		
		float moveOffset = 80; // Default value in-game
		UIGrid grid = rankingGridGO.GetComponent<UIGrid>();
		if (grid != null) {
			moveOffset = grid.cellHeight;
		}
		
		for (int i = 0; i < lines.Length; i++) {
			// This registry has to be in-between the old position and the new, or it's overlapping another
			if (i == indexNow) { // Is the moving registry
				// Moving registry always in the middle of the grid
				Vector3 anchorPosition = lines[indexNow].transform.localPosition;
				float totalDistance = Mathf.Abs(indexOld - indexNow) * moveOffset;
				// Example: now 2, old 5, cell 80. The user climbed, so the sign is -1 and yPos =
				// 160 + step*240: 400 (slot 5) at step 1 and 160 (slot 2) at step 0.
				float yPos = indexNow * moveOffset - step * totalDistance * (indexNow<indexOld?-1:1);
				anchorPosition.y = -yPos; // send to the new position
				lines[indexNow].transform.localPosition = anchorPosition;

				// Recalculate the line's position
				LeaguesLineWidget widget = (LeaguesLineWidget)lines[i].transform.gameObject.GetComponent<LeaguesLineWidget>();
				if (widget != null) {
					// Rounds yPos to the nearest slot and makes it 1-based. Example: yPos 250 with
					// cell 80 gives (250 + 40)/80 = 3.6, cast to 3, so "4." is shown.
					int newPosition = (int)((yPos+moveOffset/2)/moveOffset)+1;
					// A scale pulse plays each time the shown position changes. The tween is
					// created once with auto-remove off, so later changes can restart the same
					// tween.
					if (previousPosition >= 0 && previousPosition != newPosition) {
						if (positionTween != null) {
							positionTween.restart();
						}
						else
						{
							positionTween = widget.positionLabel.transform.scaleFrom( 0.25f, new Vector3(2f,2f,1f) );
							positionTween.autoRemoveOnComplete = false;
						}
					}
					previousPosition = newPosition;

					widget.positionLabel.text = newPosition + ".";
				
					// Points are updated
					LeaguesManager.LeagueData leagueData = InstanceManager.LeaguesManager.GetLeagueData();
					// Shows myScore + step*(old - myScore), so the points count from the old score
					// at step 1 to the new score at step 0.
					long distance = myOldRankingScore - leagueData.myScore;
					widget.rankingPointsLabel.text = string.Empty + Mathf.Abs(leagueData.myScore + (long)(step * distance));
				}
			}
			
			// While posted before old, registries go down. It's kind of complex but it works.
			if (i == indexOld || IsBetween(indexNow, indexOld, i)) {
				
				Vector3 anchorPosition = lines[i].transform.localPosition;
				float totalDistance = moveOffset;
				float yPos = moveOffset * i + step * totalDistance * (indexNow<indexOld?-1:1);
				anchorPosition.y = -yPos; // send to the new position
				lines[i].transform.localPosition = anchorPosition;
				
				// Recalculate the line's position
				LeaguesLineWidget widget = (LeaguesLineWidget)lines[i].transform.gameObject.GetComponent<LeaguesLineWidget>();
				if (widget != null) {
					widget.positionLabel.text = ((int)((yPos+moveOffset/2)/moveOffset)+1) + ".";
				}
			}
		}

		if (grid != null) {
			// Scroll the view with it
			UIPanel panel = (UIPanel)rankingScrollGO.GetComponent<UIPanel>();
			UIScrollView scrollView = (UIScrollView)rankingScrollGO.GetComponent<UIScrollView>();
			if (panel != null && scrollView != null) {
				// At step 1 the view centres indexOld's slot and at step 0 indexNow's slot; the
				// result is kept at 0 or more so the view never scrolls above the first row.
				float yOldPos = indexNow * moveOffset - (panel.height - grid.cellHeight) / 2f;
				float yNewPos = indexOld * moveOffset - (panel.height - grid.cellHeight) / 2f;
				float distance = yNewPos - yOldPos;
				float yPos = yOldPos + distance * (float)step;
				if (yPos < 0f) { // Don't let it scroll down
					yPos = 0f;
				}
				
				// All points have to be visible and intractable, and scroll-limited to limit creation/deletion count
				Vector3 p1 = lines[0].transform.localPosition;
				lines[0].transform.localPosition = new Vector3(p1.x, 0, p1.z);
				Vector3 p2 = lines[lines.Length-1].transform.localPosition;
				lines[lines.Length-1].transform.localPosition = new Vector3(p1.x, -((lines.Length-1) * 80), p1.z);
				scrollView.ResetPosition();
				scrollView.MoveRelative(Vector3.up * yPos);
				scrollView.RestrictWithinBounds(true);
				// Set back...
				lines[0].transform.localPosition = p1;
				lines[lines.Length-1].transform.localPosition = p2;
			}
		}
	}

	public void OnShowLeaguesInfo()
	{
		InstanceManager.PopupManager.OpenPopupInfoLeagues();
	}

	public void OnFightButton()
	{
		// The callback is optional; when SetOnFightBtn was never called, the button does nothing.
		if (onFightBtn != null)
		{
			onFightBtn();
		}
	}

	public void OnCollectTopRewardButton()
	{
		// Ends with the same sequence as OnEndSessionTapScreen, with a PendingTransactions(false)
		// call first. The manager state is switched before the info screen is populated.
		InstanceManager.RequestNetwork.PendingTransactions(false);
		InstanceManager.LeaguesManager.SetStateToShowLeaguesInfo();
		Populate_LeaguesInfo();
		InstanceManager.LeaguesManager.SetNewSeassonJustStarted(false);
		InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup(true);
	}

	public void OnEndSessionTapScreen()
	{
		InstanceManager.LeaguesManager.SetStateToShowLeaguesInfo();
		Populate_LeaguesInfo();
		InstanceManager.LeaguesManager.SetNewSeassonJustStarted(false);
		InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup(true);
	}

	public void OnPromotionUpTapScreen()
	{
		// Populate_PromotionUp cleared the ranking backup, so this ranking appears without the
		// slide animation.
		Populate_Ranking(InstanceManager.LeaguesManager.GetLeagueData());
	}

	public void OnRefreshNeeded()
	{
		// Acts once: it clears the screens, asks the manager to reset its league info and sets
		// forceReload, which blocks later calls until other code clears it.
		if (!forceReload)
		{
			CleanScreenBody();
			InstanceManager.LeaguesManager.ResetInfo();
			forceReload = true;
		}
	}

	/// <summary>
	/// Fills the shared reveal body for joining a league. The description line appears only when
	/// the manager flags a better league than before and the score is positive. All reveal parts
	/// start transparent, and sprites 1 and 2 of the icon are turned by -69 and +69 degrees so that
	/// step 2 of the animation can turn them back; the icon prefab therefore needs at least three
	/// UISprites.
	/// </summary>
	public void Populate_JoinLeague(string leagueSku, long myScore)
	{
		CleanScreenBody();
		mainPromotionUpGO.SetActive(true);

		promotionUpTitleLabel.Tid = "TID_PVP_LEAGUE_JOINED_NAME";
		promotionUpTextLabel.enabled = (InstanceManager.LeaguesManager.flagStartingBetterLeagueThanBefore && myScore > 0);
		promotionUpTextLabel.text = Localization.Get("TID_PVP_LEAGUE_JOINED_DESC", new string[] {string.Empty + myScore});

		// league name and icon
		DefinitionNode leagueDef = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", leagueSku);
		promotionUpLeagueNameLabel.text = Localization.Get("TID_GENERAL_LEAGUE_SPECIFIC", new string[] { Localization.Get(leagueDef.Get("tidName")) });
		promotionUpLeagueNameLabel.color = GetLeagueLabelColor(leagueSku);
		NGUITools.DestroyAllChildren(promotionUpLeagueIconGO.transform);
		NGUITools.AddChild(promotionUpLeagueIconGO, mapSpriteNameToPrefab[leagueDef.Get("iconName")]);

		// reward
		InstanceManager.ResourcesCatalog.SetReward(promotionUpBonusSprite, promotionUpBonusLabel, leagueDef.Get("leagueBonus"));

		// Unlike the ranking and info screens, this screen places the conditions box beside the
		// reveal and hides it when the season has no modifiers.
		leagueConditionsAnchorGO.transform.localPosition = new Vector3(110f,47f);
		EnableConditions(leagueConditionsAnchorGO, true);

		// Reset UI to be animated
		promotionUpTitleLabel.alpha = 0f;
		promotionUpTextLabel.alpha = 0f;
		promotionUpLeagueIconGO.GetComponentInChildren<UISprite>().alpha = 0f;
		promotionUpLeagueNameLabel.alpha = 0f;
		promotionUpBonusDescLabel.alpha = 0f;
		promotionUpBonusLabel.alpha = 0f;
		UISprite[] sprites = promotionUpLeagueIconGO.GetComponentsInChildren<UISprite>();
		sprites[1].transform.Rotate(0,0,-69);
		sprites[2].transform.Rotate(0,0,69);
		
		currentScreen = EScreen.JOIN_LEAGUE;
		animPart = 0;
		animTimeTotal = animTimeLeft = 0.5f;
		InstanceManager.AudioManager.PlayClip("sfx/LeagueJoin",1f);
	}
	
	/// <summary>
	/// Plays the reveal in six timed steps: the title, the icon, the icon rotation, the league
	/// name, a fade of the bonus description and text, and the bonus. Each scale step uses i =
	/// sin((left/total)*π/2), which runs from 1 to 0, with scale 4i+1 (from 5 down to 1) and alpha
	/// 1-i. Example: halfway through, sin(π/4) ≈ 0.707, so scale ≈ 3.83 and alpha ≈ 0.29. After
	/// step 5, animPart becomes 6 and nothing else runs.
	/// </summary>
	private void UpdateTabPromotionUp()
	{
		switch (animPart) {
		case 0:
			// Animate title, reward
			Vector3 s = promotionUpTitleLabel.transform.localScale;
			// Update counters
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);
			float i = animTimeLeft/animTimeTotal;
			i = Mathf.Sin(i * Mathf.PI / 2);
			s.x = s.y = i*4 + 1;
			promotionUpTitleLabel.alpha = 1-i;
			// Change the scale
			promotionUpTitleLabel.transform.localScale = s;
			
			if (animTimeLeft <= 0) {
				// Next!
				animPart++;
				animTimeTotal = animTimeLeft = 0.4f;
			}
			break;
		case 1:
			// Animate title, icon
			s = promotionUpLeagueIconGO.transform.localScale;
			// Update counters
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);
			i = animTimeLeft/animTimeTotal;
			i = Mathf.Sin(i * Mathf.PI / 2);
			// The icon settles at scale 1.63 rather than 1.
			s.x = s.y = i*4+1.63f;
			promotionUpLeagueIconGO.GetComponentInChildren<UISprite>().alpha = 1-i;
			// Change the scale
			promotionUpLeagueIconGO.transform.localScale = s;
			
			if (animTimeLeft <= 0) {
				// Next!
				animPart++;
				animTimeTotal = animTimeLeft = 69f;
			}
			break;
		case 2:
			// rotating icon
			float DEGREESPERSECOND = 5;
			animTimeLeft -= DEGREESPERSECOND;
			UISprite[] sprites = promotionUpLeagueIconGO.GetComponentsInChildren<UISprite>();
			sprites[1].transform.Rotate(0,0,DEGREESPERSECOND);
			sprites[2].transform.Rotate(0,0,-DEGREESPERSECOND);
			
			if (animTimeLeft <= 0) {
				// Next!
				animPart++;
				animTimeTotal = animTimeLeft = 0.3f;
			}
			break;
		case 3:
			// Animate icon, name
			s = promotionUpLeagueNameLabel.transform.localScale;
			// Update counters
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);
			i = animTimeLeft/animTimeTotal;
			i = Mathf.Sin(i * Mathf.PI / 2);
			s.x = s.y = i*4 + 1;
			promotionUpLeagueNameLabel.alpha = 1-i;
			// Change the scale
			promotionUpLeagueNameLabel.transform.localScale = s;
			
			if (animTimeLeft <= 0) {
				// Next!
				animPart++;
				animTimeTotal = animTimeLeft = 0.5f;
			}
			break;
		case 4:
			// Fade out name, text
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);
			// A linear fade with no scaling, unlike the other steps.
			i = animTimeLeft/animTimeTotal;
			promotionUpBonusDescLabel.alpha = 1-i;
			promotionUpTextLabel.alpha = 1-i;
			
			if (animTimeLeft <= 0) {
				// Next!
				animPart++;
				animTimeTotal = animTimeLeft = 0.25f;
			}
			break;
		case 5:
			// Animate reward
			s = promotionUpBonusLabel.transform.localScale;
			// Update counters
			animTimeLeft = Mathf.Max(0f, animTimeLeft - Time.deltaTime);
			i = animTimeLeft/animTimeTotal;
			i = Mathf.Sin(i * Mathf.PI / 2);
			s.x = s.y = i*4 + 1;
			promotionUpBonusLabel.alpha = 1-i;
			// Change the scale
			promotionUpBonusLabel.transform.localScale = s;
			
			if (animTimeLeft <= 0) {
				// Next!
				animPart++;
				animTimeTotal = animTimeLeft = 0.5f;
			}
			break;
		}
	}
	
	/// <summary>
	/// Fills the same reveal body as Populate_JoinLeague, with a promoted or demoted title and no
	/// description line. It does not move or refresh the conditions box.
	/// </summary>
	public void Populate_PromotionUp(string targetLeagueSku, bool movingToNextLeague)
	{
		CleanScreenBody();
		mainPromotionUpGO.SetActive(true);

		promotionUpTitleLabel.Tid = movingToNextLeague ? "TID_PVP_LEAGUE_CHANGE_PROMOTED_DESC" : "TID_PVP_LEAGUE_CHANGE_DEMOTED_DESC";
		promotionUpTextLabel.enabled = false;

		// league name and icon
		DefinitionNode leagueDef = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", targetLeagueSku);		
		promotionUpLeagueNameLabel.text = Localization.Get("TID_GENERAL_LEAGUE_SPECIFIC", new string[]{Localization.Get(leagueDef.Get("tidName"))});
		promotionUpLeagueNameLabel.color = GetLeagueLabelColor(targetLeagueSku);
		NGUITools.DestroyAllChildren(promotionUpLeagueIconGO.transform);
		NGUITools.AddChild(promotionUpLeagueIconGO, mapSpriteNameToPrefab[leagueDef.Get("iconName")]);

		// reward
		InstanceManager.ResourcesCatalog.SetReward(promotionUpBonusSprite, promotionUpBonusLabel, leagueDef.Get("leagueBonus"));
		
		// Reset UI to be animated
		promotionUpTitleLabel.alpha = 0f;
		promotionUpLeagueIconGO.GetComponentInChildren<UISprite>().alpha = 0f;
		promotionUpLeagueNameLabel.alpha = 0f;
		promotionUpBonusDescLabel.alpha = 0f;
		promotionUpBonusLabel.alpha = 0f;
		UISprite[] sprites = promotionUpLeagueIconGO.GetComponentsInChildren<UISprite>();
		sprites[1].transform.Rotate(0,0,-69);
		sprites[2].transform.Rotate(0,0,69);
		
		currentScreen = EScreen.PROMOTION;
		animPart = 0;
		animTimeTotal = animTimeLeft = 0.5f;
		InstanceManager.AudioManager.PlayClip("sfx/LeagueJoin",1f);

		// the ranking will show a refresh instead of the scroll animation
		myPreviousRankingIndexBackup = -1;
	}

	/// <summary>
	/// position is zero-based. A position below 3 in the first league of the "leagues" sku list
	/// leads to the reward screen instead. Example: position 1 in that league shows the reward
	/// screen with "2". Otherwise all three season rewards are listed on the plain screen.
	/// </summary>
	public void Populate_SessionEnd(string leagueSku, string seasonSku, int position, long score)
	{
		if (position < 3 && DefinitionsManager.Instance.GetSkuList("leagues").IndexOf(leagueSku) == 0)
		{
			Populate_SessionEndWithReward(leagueSku, seasonSku, position, score);
			return;
		}

		CleanScreenBody();
		mainSessionEndGO.SetActive(true);

		// league icon
		DefinitionNode leagueDef = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", leagueSku);
		NGUITools.DestroyAllChildren(sessionEndLeagueIconGO.transform);
		NGUITools.AddChild(sessionEndLeagueIconGO, mapSpriteNameToPrefab[leagueDef.Get("iconName")]);

		// position & score
		sessionEndPositionLabel.text = string.Empty + (position+1); // we get the literal position as output but the logic is zero-based
		sessionEndScoreLabel.text = string.Empty + score;

		// season rewards
		DefinitionNode seasonDef = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
		InstanceManager.ResourcesCatalog.SetReward(sessionEndRewardTop1Sprite, sessionEndRewardTop1Label, seasonDef.Get("rewardTop1"));
		InstanceManager.ResourcesCatalog.SetReward(sessionEndRewardTop2Sprite, sessionEndRewardTop2Label, seasonDef.Get("rewardTop2"));
		InstanceManager.ResourcesCatalog.SetReward(sessionEndRewardTop3Sprite, sessionEndRewardTop3Label, seasonDef.Get("rewardTop3"));

		currentScreen = EScreen.SEASON_END;
	}

	/// <summary>
	/// The caller guarantees position is 0, 1 or 2, which indexes both positionTid and the reward
	/// switch. For a reward string starting with "pc:", the first detail sprite is swapped and the
	/// second one is hidden.
	/// </summary>
	private void Populate_SessionEndWithReward(string leagueSku, string seasonSku, int position, long score)
	{
		CleanScreenBody();
		mainSessionEndWithRewardGO.SetActive(true);

		// title
		string[] positionTid = { "TID_GENERAL_1ST", "TID_GENERAL_2ND", "TID_GENERAL_3RD" };
		string positionDesc = Localization.Get(positionTid[position]);
		sessionEndWithRewardTitleLabel.text = Localization.Get("TID_PVP_LEAGUE_SEASON_OVER_TOP_DESC", new string[] { positionDesc });

		// league icon
		DefinitionNode leagueDef = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", leagueSku);
		NGUITools.DestroyAllChildren(sessionEndWithRewardLeagueIconGO.transform);
		NGUITools.AddChild(sessionEndWithRewardLeagueIconGO, mapSpriteNameToPrefab[leagueDef.Get("iconName")]);

		// position & score
		sessionEndWithRewardPositionLabel.text = string.Empty + (position+1); // we get the literal position as output but the logic is zero-based
		sessionEndWithRewardScoreLabel.text = string.Empty + score;

		// season reward
		DefinitionNode seasonDef = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
		string rewardStr = string.Empty;
		switch (position)
		{
		case 0: rewardStr = seasonDef.Get("rewardTop1"); break;
		case 1: rewardStr = seasonDef.Get("rewardTop2"); break;
		case 2: rewardStr = seasonDef.Get("rewardTop3"); break;
		default: break;
		}
		InstanceManager.ResourcesCatalog.SetReward(sessionEndWithRewardSprite, sessionEndWithRewardLabel, rewardStr);
		if (rewardStr.StartsWith("pc:"))
		{
			sessionEndWithRewardDetail1Sprite.spriteName = "icon_pc_03";
			sessionEndWithRewardDetail2Sprite.enabled = false;
		}

		currentScreen = EScreen.SEASON_END;
	}

	/// <summary>
	/// Shows the conditions body next to the maintenance message, and EnableConditions still
	/// decides whether the anchor itself is visible.
	/// </summary>
	public void Populate_MaintenancePage()
	{
		CleanScreenBody();
		mainMaintenanceGO.SetActive(true);
		mainConditionsGO.SetActive(true);
		EnableConditions(leagueConditionsAnchorGO, false);
	}

	/// <summary>
	/// Returns whether the conditions anchor ends up visible. This needs a fighting, need-to-fight
	/// or maintenance state, a season sku and a non-empty conditionType. A "none" type hides both
	/// the texture and the icon, and other types show the season's conditionIcon sprite. With
	/// hideIfNoModifications, a "none" type hides the anchor and returns false; otherwise the label
	/// gets the parsed description.
	/// </summary>
	public static bool EnableConditions(GameObject conditionsAnchorGO, bool hideIfNoModifications = false)
	{
		bool enabled = false;
		conditionsAnchorGO.SetActive(false);

		LeaguesManager.LeagueData leagueData = InstanceManager.LeaguesManager.GetLeagueData();
		if (leagueData.state == LeaguesManager.EState.YOU_NEED_TO_FIGHT_PVP 
			|| leagueData.state == LeaguesManager.EState.FIGHTING_IN_A_LEAGUE
			|| leagueData.state == LeaguesManager.EState.MAINTENANCE)
		{
			if (!string.IsNullOrEmpty(leagueData.seasonSku))
			{
				DefinitionNode seasonDef = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", leagueData.seasonSku);
				string conditionType = seasonDef.Get("conditionType");
				if (!string.IsNullOrEmpty(conditionType))
				{
					enabled = true;
					conditionsAnchorGO.SetActive(true);

					if (conditionType.Equals("none"))
					{
						conditionsAnchorGO.GetComponentInChildren<UITexture>().enabled = false;
						conditionsAnchorGO.GetComponentInChildren<UISprite>().enabled = false;
					}
					else
					{
						conditionsAnchorGO.GetComponentInChildren<UITexture>().enabled = false;
						conditionsAnchorGO.GetComponentInChildren<UISprite>().spriteName = seasonDef.Get("conditionIcon");
					}

					if (hideIfNoModifications && conditionType.Equals("none"))
					{
						enabled = false;
						conditionsAnchorGO.SetActive(false);
					}
					else
					{
						conditionsAnchorGO.GetComponentInChildren<UILabel>().text = ParseConditionsText(seasonDef);
					}
				}
			}
		}

		return enabled;
	}

	/// <summary>
	/// Fills each %placeholder% found in the localized description. Example: a conditionPercentage
	/// of 0.25 gives "25%", and a missing value defaults to 1.0, which gives "100%". Ship and
	/// hazard names come from the first definition whose type equals conditionTarget, which is
	/// empty when the season has none.
	/// </summary>
	private static string ParseConditionsText(DefinitionNode seasonDef)
	{
		string textParsed = Localization.Get(seasonDef.Get("conditionDesc"));

		// %condPercentage%
		// %condShipName%
		// %condRoomName%
		// %condHazardName%
		// %condAmount%
		string[] replacementChunks = new string[] { "condPercentage", "condShipName", "condRoomName", "condHazardName", "condAmount" };
		string conditionType = string.Empty;
		if (seasonDef.Has("conditionTarget"))
		{
			conditionType = seasonDef.Get("conditionTarget");
		}

		string value = string.Empty;
		for (int i = 0; i < replacementChunks.Length; ++i)
		{
			if (textParsed.IndexOf(replacementChunks[i]) > -1)
			{
				List<DefinitionNode> defList;
				switch (replacementChunks[i])
				{
				case "condPercentage":
					float percValue = seasonDef.GetAsFloat("conditionPercentage", 1.0f);
					int percInt = (int)(percValue * 100);
					value = percInt + "%";
					break;
				case "condShipName":
					defList = DefinitionsManager.Instance.GetDefinitionsWithType("ships", conditionType);
					value = Localization.Get(defList[0].Get("tidName"));
					break;
				case "condRoomName":
					// Different shops / Same tidName -> select all shops that point to the same tidName
					textParsed = textParsed.Replace("%condRoomName%", GetRoomNamesFromRoomType(seasonDef.Get("conditionTarget")));
					break;
				case "condHazardName":
					defList = DefinitionsManager.Instance.GetDefinitionsWithType("hazards", conditionType);
					value = Localization.Get(defList[0].Get("tidName"));
					break;
				case "condAmount":
					value = seasonDef.Get("conditionAmount");
					break;
				}

				textParsed = textParsed.Replace("%" + replacementChunks[i] + "%", value);
			}
		}
		return textParsed;
	}

	/// <summary>
	/// Joins the localized names of the rooms whose "name" is roomType, separated by ", ". A name
	/// is skipped when it already appears in the result, and the trailing ", " is removed. With no
	/// rooms found, the result is empty.
	/// </summary>
	private static string GetRoomNamesFromRoomType(string roomType)
	{
		List<DefinitionNode> rooms = DefinitionsManager.Instance.GetDefinitionsListByVariable("rooms", "name", roomType);
		string result = string.Empty;
		string resultStrLine;
		foreach (DefinitionNode room in rooms)
		{
			resultStrLine = Localization.Get(room.Get("tidName"));
			if (result.IndexOf(resultStrLine) == -1)
			{
				result += resultStrLine + ", ";
			}
		}
		if (result.Length >= 2)
		{
			result = result.Substring(0, result.Length - 2);
		}
		return result;
	}

	public static void SkipScrollRankingPosition()
	{
		// Makes the next Populate_Ranking show its rows without the slide.
		myPreviousRankingIndexBackup = -1;
	}

	public void Populate_LeaguesInfo()
	{
		CleanScreenBody();
		mainLeaguesInfoGO.SetActive(true);

		NGUITools.DestroyAllChildren(leaguesInfoWidgetsGO.transform);
		CreateWidgets();

		leagueConditionsAnchorGO.transform.localPosition = new Vector3(0f,0f);
		EnableConditions(leagueConditionsAnchorGO, false);

		currentScreen = EScreen.SHOW_LEAGUES;

		// Clears the backup, so the ranking shown after this screen starts without the slide.
		myPreviousRankingIndexBackup = -1;
	}

	/// <summary>
	/// Iterates the definitions from last to first, so the last element gets index 1 and the first
	/// gets the league count. Example: with 5 leagues, leaguesArray[4] gets 1 and leaguesArray[0]
	/// gets 5. DistributeArea, if present, then lays the widgets out.
	/// </summary>
	private void CreateWidgets()
	{
		Dictionary<string, DefinitionNode> leaguesDefs = DefinitionsManager.Instance.GetDefinitions("leagues");
		int leaguesCount = leaguesDefs.Count;
		DefinitionNode[] leaguesArray = new DefinitionNode[leaguesCount];
		leaguesDefs.Values.CopyTo(leaguesArray, 0);
		for (int i = leaguesCount - 1; i >= 0; i--)
		{
			CreateSimpleWidget(leaguesArray[i], leaguesCount - i);
		}

		DistributeArea distArea = leaguesInfoWidgetsGO.GetComponent<DistributeArea>();
		if (distArea != null)
		{
			distArea.Distribute();
		}
	}

	private void CreateSimpleWidget(DefinitionNode def, int index)
	{
		GameObject instGo = NGUITools.AddChild(leaguesInfoWidgetsGO, leaguesInfoWidgetPrefab);
		if (instGo != null)
		{
			LeagueWidgetInfo widget = instGo.GetComponent<LeagueWidgetInfo>();
			if (widget != null)
			{
				widget.leagueName.text = Localization.Get("TID_GENERAL_LEAGUE_SPECIFIC", new string[]{Localization.Get(def.Get("tidName"))});
				widget.leagueName.color = GetLeagueLabelColor(def.Get("sku"));

				InstanceManager.ResourcesCatalog.SetReward(widget.leagueCurrencyIcon, widget.leagueBonusValue, def.Get("leagueBonus"));

				// The bonus label is sized to its printed text plus 2, and the icon is moved so
				// icon and label together are centred. Example: icon 30 and label 50 give a total
				// of 80, so the icon's x = (-80 + 30)/2 = -25.
				widget.leagueBonusValue.width = Mathf.CeilToInt(widget.leagueBonusValue.printedSize.x) + 2;

				Vector3 localPosVector;

				int totalWidth = widget.leagueCurrencyIcon.width + widget.leagueBonusValue.width;
				localPosVector = widget.leagueCurrencyIcon.transform.localPosition;
				localPosVector.x = (-totalWidth + widget.leagueCurrencyIcon.width) / 2f;
				widget.leagueCurrencyIcon.transform.localPosition = localPosVector;

				// Taller backgrounds for higher indexes: index 5 adds 100. The icon is then placed
				// 30 below the background's new top.
				widget.background.height += 20 * (index);

				// league icon
				string iconName = def.Get("iconName");
				if (!string.IsNullOrEmpty(iconName))
				{
					NGUITools.AddChild(widget.leagueIconGO, mapSpriteNameToPrefab[iconName]);
				}
				localPosVector = widget.leagueIconGO.transform.localPosition;
				localPosVector.y = widget.background.transform.localPosition.y + widget.background.height - 30;
				widget.leagueIconGO.transform.localPosition = localPosVector;
				widget.leagueIconGO.transform.localScale = new Vector2(0.7f, 0.7f);

				// elo needed
				long eloNedeed = InstanceManager.LeaguesManager.GetAmountOfScoreNeededToPromote(def.Get("sku"));
				// A zero or negative score means no promotion threshold, so the text and its icon
				// are hidden.
				if (eloNedeed > 0)
				{
					widget.leagueElo.text = string.Empty + eloNedeed;
				}
				else
				{
					widget.leagueElo.text = string.Empty;
					widget.leagueEloIcon.enabled = false;
				}
			}
		}
	}

	public static Color GetLeagueLabelColor(string sku)
	{
		switch (sku)
		{
		case "league_001": return MyUtils.HexToColor("f5f4f3");
		case "league_002": return MyUtils.HexToColor("f2ad00");
		case "league_003": return MyUtils.HexToColor("a59d9a");
		case "league_004": return MyUtils.HexToColor("d75221");
		case "league_005": return MyUtils.HexToColor("b3765f");
		}

		// An unknown sku gets the same colour string as league_003.
		return MyUtils.HexToColor("a59d9a");
	}

	public VALLARAButton GetFightButton()
	{
		VALLARAButton button = null;
		// The info screen's button wins when both bodies are active; null is returned when neither
		// is active.
		if (mainLeaguesInfoGO != null && mainLeaguesInfoGO.activeSelf)
		{
			button = mainLeaguesInfoFightButton;
		}
		else if (mainLeaguesRankingGO != null && mainLeaguesRankingGO.activeSelf)
		{
			button = mainLeaguesRankingFightButton;
		}
		
		return button;
	}
}
