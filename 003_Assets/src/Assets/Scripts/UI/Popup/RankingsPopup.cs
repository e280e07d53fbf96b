/*
 * Runs the rankings popup, which hosts up to four tab bodies (players leaderboard, friends,
 * leagues, factions war). Only one body is shown at a time. Awake registers each tab's toggle,
 * hides features that are disabled, and calls SelectOpenTab to pick the first tab. Toggle and
 * fight-button callbacks only record the click; Update applies it on the next frame through
 * Input_Update. Leaderboard replies from RequestNetwork fill a reused pool of RankingLineWidget
 * rows, adding the local player if the server left them out. A small step machine drives the
 * factions-war tutorial: it waits for the open animation, shows a speech, then reports the
 * tutorial finished.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class RankingsPopup : Popup, PopupTabsContainer
{
    /// <summary>
    /// Public behaviour mode set through SetMode; it controls UI locking, the tutorial arrow and
    /// whether ProcessFightBtnClicked applies the league time check.
    /// </summary>
    public enum EMode
    {
        None,
        Normal,
        TeachFight,
        Locked,
    }

    private RequestNetwork requestNetwork;
    public GameObject			anchor;
	public GameObject 			loadingSprite;
    public GameObject			playersGrid;
    private UIGrid				grid;
	public UIScrollView			scroll;
	public GameObject 			rankingLinePrefab;
    public GameObject           topPlayerTab;
    public GameObject           friendsTab;
	public GameObject			roomsScrollPanelBack;
    public VALLARAButton			closeBtn;

	/// <summary>
	/// Pool of row widgets, reused between refreshes; rows beyond the current result count are
	/// deactivated, never destroyed.
	/// </summary>
	private List< RankingLineWidget > rankingLines = new List< RankingLineWidget >();
	/// <summary>
	/// Number of entries in the server's "current" array at the last refresh, before any
	/// local-player row is added; UpdateRankingLinesVisibility walks only this many rows.
	/// </summary>
	private int					leaderboardSize = 0;

    public LeaderboardBody      leaderboardBody;
    public GameObject           leagueConditionsAnchorGO;

    public FriendsBody          friendsBody;

    /// <summary>
    /// Distance from anchor within which UpdateRankingLinesVisibility keeps a row active.
    /// </summary>
    public float                rankingLineDistances = 1.0f;

    private UIPanel             panel;
    private TopUI               topUI;

    /// <summary>
    /// Main camera disabled while the popup is open; kept so OnCloseBtn or ExtendedClose can
    /// re-enable it, and nulled there so it is restored once.
    /// </summary>
    private Camera camera3D;


    enum ETab
    {
        NONE,
        FRIENDS,
        PLAYERS,
        LEAGUES,
        FACTIONS_WAR
    }

    /// <summary>
    /// Tab currently shown; SetTab hides this tab's body before switching.
    /// </summary>
    private ETab tab = ETab.PLAYERS;

    public GameObject   leaguesTab;
    public LeaguesBody  leaguesBody;

    public GameObject           factionsWarTab;
    public FactionsWarBodyContainer   factionsWarBody;

    /// <summary>
    /// Set by the fight-button callback and consumed by the next Input_Update, so the click is
    /// handled inside Update.
    /// </summary>
    private bool fightBtnClicked = false;

    private EMode mode = EMode.Normal;


    enum ETutorialStep
    {
        None,
        WaitingForPopupToBeOpened,

        ShowingSpeech,

        Done
    }

    /// <summary>
    /// Maps each registered tab toggle to its tab; stays null if no toggle was found in Awake.
    /// </summary>
    private Dictionary< UIToggle, ETab > toggles = null;
    /// <summary>
    /// Toggle whose click is waiting for the next Input_Update; null when nothing is pending.
    /// </summary>
    private UIToggle toggleClicked = null;

    private ETutorialStep tutorialStep = ETutorialStep.None;

    private SpeechTask speechTask;

    /// <summary>
    /// Setting a step forwards it to the current tutorial type's handler. Setting Done finishes the
    /// tutorial and then reassigns None through this same setter, so the handler runs once more
    /// with None and the recursion stops.
    /// </summary>
    private ETutorialStep TutorialStep
    {
        get { return tutorialStep; }
        set
        {
            FlowManager.ETutorialType tutorialType = InstanceManager.FlowManager.CurrentTutorialType;

            ETutorialStep oldValue = tutorialStep;
            tutorialStep = value;

            switch (tutorialType)
            {
                case FlowManager.ETutorialType.TeachFactionsWars:
                    TutorialFactionsWars_SetTutorialStep(oldValue, tutorialStep);
                    break;
            }

            if (tutorialStep == ETutorialStep.Done)
            {
                FinishTutorial(tutorialType);
                TutorialStep = ETutorialStep.None;
            }
        }
    }

    private void StartTutorial(FlowManager.ETutorialType _tutorialType)
    {
        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.TeachFactionsWars:
                TutorialFactionsWars_Start();
                break;
        }
    }

    private void FinishTutorial(FlowManager.ETutorialType _tutorialType)
    {
        TutorialEvent e = UISceneController.GetTutorialEvent();
        e.Setup(TutorialEvent.EAction.Finish, _tutorialType);
        EventManager.Instance.DispatchEvent(e);

        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.TeachFactionsWars:
                TutorialFactionsWars_Finish();
                break;
        }
    }

    /// <summary>
    /// Returns None for any tutorial type other than TeachFactionsWars, which ends a running
    /// tutorial sequence.
    /// </summary>
    private ETutorialStep GetNextTutorialStep(ETutorialStep _step)
    {
        ETutorialStep step = ETutorialStep.None;

        FlowManager.ETutorialType tutorialType = InstanceManager.FlowManager.CurrentTutorialType;

        switch (tutorialType)
        {
            case FlowManager.ETutorialType.TeachFactionsWars:
                step = TutorialFactionsWars_GetNextTutorialStep(_step);
                break;
        }

        return step;
    }

    private void AdvanceCurrentTutorialStep()
    {
        ETutorialStep goTostep = GetNextTutorialStep(TutorialStep);

        TutorialStep = goTostep;
    }

    /// <summary>
    /// The static fight callback lets every tab body route its fight button to this popup. The
    /// close button stays hidden until OnOpenAnimationDone.
    /// </summary>
    protected override void Awake()
    {
        RankingsPopupTabBody.OnFightBtn = OnFightBtn;

		closeBtn.gameObject.SetActive(false);
		rankingLinePrefab.SetActive(false);

        requestNetwork = InstanceManager.RequestNetwork;
        requestNetwork.onLeaderboardResponse += OnLeaderboardResponse;
        requestNetwork.onLeaderboardResponseError += OnLeaderboardResponseError;

		grid = playersGrid.GetComponent< UIGrid >();
		if( grid != null )
		{
			// Rows are ordered by rank index through CompareLines whenever the grid repositions.
			grid.onCustomSort += CompareLines;
		}

        loadingSprite.SetActive(false);

        leaderboardBody.Setup(this);
        leaderboardBody.Hide();

        friendsBody.Setup(this);
        friendsBody.Hide();

		base.Awake();

		minDepth = 4;

        panel = GetComponent< UIPanel >();

        // The friends tab is registered only on non-Facebook builds and is also hidden on Facebook
        // builds below.
        Input_AddTab(ETab.PLAYERS, topPlayerTab);
        if (BuildSettings.SOURCE_PLATFORM != BuildSettings.ESourcePlatform.FACEBOOK)
        {
            Input_AddTab(ETab.FRIENDS, friendsTab);
        }

        Input_AddTab(ETab.LEAGUES, leaguesTab);

		FlowManager flowManager = InstanceManager.FlowManager;
		bool useLeagues = InstanceManager.Config.UseLeagues();
        bool factionsEnabled = InstanceManager.Config.IsFactionsEnabled();
        bool factionsWarUnlocked = flowManager.IsFactionsWarsUnlocked();

        // With factions enabled the tab is registered but its behaviour and collider are turned
        // off while the war is locked, so it shows but cannot be clicked; with factions disabled
        // the tab and body are hidden.
        if (factionsWarTab != null)
        {
            if (factionsEnabled)
            {
                Input_AddTab(ETab.FACTIONS_WAR, factionsWarTab);

                UITabBehavior factionsWarUITabBehavior = factionsWarTab.GetComponent<UITabBehavior>();
                factionsWarUITabBehavior.IsEnabled = factionsWarUnlocked;

                BoxCollider collider = factionsWarUITabBehavior.GetComponent<BoxCollider>();
                if (collider != null)
                {
                    collider.enabled = factionsWarUnlocked;
                }
            }
            else
            {
                FactionsWarCancelFeature();
            }
        }

        if (!useLeagues)
        {
            LeaguesCancelFeature();
        }

        if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
        {
            friendsTab.SetActive(false);
        }

        // Runs after all toggles are registered, so it can set startsActive on each of them.
        SelectOpenTab();

        topUI = FindObjectOfType<TopUI>();
        if (topUI != null)
        {
            // Currency bar is shown only for the factions-war tab.
            topUI.gameObject.SetActive(AreCurrencyVisibleInTab(tab));
            topUI.SetDangerLevelIsVisible(false);
        }
	}

    /// <summary>
    /// Picks the opening tab in priority order: factions war when its tutorial must start, else
    /// factions war when enabled and unlocked, else leagues, else players. With leagues on,
    /// factions war gives way to leagues when the league expired or changed and the user war has
    /// not expired, or when there is no user war and joining the next one is not allowed. For
    /// example, factions unlocked, leagues on, league expired and war not expired opens LEAGUES.
    /// </summary>
    private void SelectOpenTab()
    {
        FlowManager flowManager = InstanceManager.FlowManager;
        bool useLeagues = InstanceManager.Config.UseLeagues();
        bool factionsEnabled = InstanceManager.Config.IsFactionsEnabled();
        bool mustOpenFactionsWarTab = false;
        bool factionsWarUnlocked = flowManager.IsFactionsWarsUnlocked();

        FactionsManager factionsManager = InstanceManager.FactionsManager;

        bool needFactionsWarTutorial = false;

        if (factionsWarTab != null && factionsEnabled)
        {
            if (factionsManager.UserWar_IsExpired)
            {
                mustOpenFactionsWarTab = true;
            }

            // The tutorial starts only once: war unlocked, TeachFactionsWars never played, no
            // other tutorial running, and the user in no war. Dispatching the Start event precedes
            // StartTutorial, which sets the first step.
            if (factionsWarUnlocked &&
                !flowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachFactionsWars) &&
				!flowManager.IsATutorialRunning() &&
				factionsManager.UserWar_IsNone)
            {
                mustOpenFactionsWarTab = true;
                needFactionsWarTutorial = true;

                FlowManager.ETutorialType tutorialType = FlowManager.ETutorialType.TeachFactionsWars;
                TutorialEvent tutorialEvent = UISceneController.GetTutorialEvent();
                tutorialEvent.Setup(TutorialEvent.EAction.Start, tutorialType);
                EventManager.Instance.DispatchEvent(tutorialEvent);

                StartTutorial(tutorialType);
            }
        }

        bool launchedFromPVPEvent = false;
		// A league that expired or changed rank since last seen counts as launched from a PvP
		// event.
		if( useLeagues )
		{
			if( InstanceManager.LeaguesManager.GetState() == LeaguesManager.EState.LEAGUE_EXPIRED ||
				InstanceManager.LeaguesManager.IsLeagueChanged() != LeaguesManager.ELeagueChange.NO_CHANGE )
			{
                launchedFromPVPEvent = true;
			}
		}

        // Select the tab wiwth more priority
        ETab tabToOpen = ETab.PLAYERS;
        if (needFactionsWarTutorial)
        {
            tabToOpen = ETab.FACTIONS_WAR;
        }
        else if (factionsEnabled && factionsWarUnlocked)
        {
            tabToOpen = ETab.FACTIONS_WAR;
            if (useLeagues)
            {
                if ((launchedFromPVPEvent && !mustOpenFactionsWarTab)
                    || (factionsManager.UserWar_IsNone && !factionsManager.NextAvailableWar_JoinWarIsAllowed()))
                {
                    tabToOpen = ETab.LEAGUES;
                }
            }
        }
        else if (useLeagues)
        {
            tabToOpen = ETab.LEAGUES;
        }
        
        // Now set the toggle status
        if (toggles != null)
        {
            // Only the chosen tab's toggle starts active; every other registered toggle is
            // cleared.
            foreach (KeyValuePair< UIToggle, ETab > pair in toggles)
            {
                if (pair.Value == tabToOpen)
                {
                    pair.Key.startsActive = true;
                }
                else
                {
                    pair.Key.startsActive = false;
                }
            }
        }

        SetTab(tabToOpen);
    }

    /// <summary>
    /// Opens the factions-war tab from outside. Only this tab's toggle gets startsActive; the other
    /// toggles and the currency bar are left as they are.
    /// </summary>
    public void PutTabFactionsWar()
    {
        UIToggle uiToggle = factionsWarTab.GetComponent< UIToggle >();
        if (uiToggle != null)
        {
            uiToggle.startsActive = true;
        }

        SetTab(ETab.FACTIONS_WAR);
    }

    /// <summary>
    /// The close button and the main-camera switch-off happen only after the open animation, so the
    /// scene stays visible while the popup animates in.
    /// </summary>
    protected override void OnOpenAnimationDone ()
	{
        this.closeBtn.gameObject.SetActive(true);

        camera3D = Camera.main;
        if (camera3D != null)
            camera3D.enabled = false;

        base.OnOpenAnimationDone();
	}
	
	//------------------------------------------------------------------------------------------//
	public override void OnDestroy()
	{
		// The base cleanup and network unsubscription follow; unsubscribing stops replies from
		// reaching this destroyed popup.
		PopupLeagues.SkipScrollRankingPosition();
		
		base.OnDestroy();
        requestNetwork.onLeaderboardResponse -= OnLeaderboardResponse;
        requestNetwork.onLeaderboardResponseError -= OnLeaderboardResponseError;

        requestNetwork = null;
		anchor					= null;
		loadingSprite 			= null;
		playersGrid 			= null;
		grid 					= null;
		scroll 					= null;
		rankingLinePrefab 		= null;
		roomsScrollPanelBack 	= null;
		closeBtn 				= null;
		rankingLines			= null;

        factionsWarTab = null;
        factionsWarBody = null;

        panel = null;

        topPlayerTab = null;
        friendsTab = null;

        camera3D = null;

        // A speech still in progress is returned to the task manager, when one still exists, so
        // the task is not kept after destruction.
        if (speechTask != null)
        {
            if (InstanceManager.TaskManager != null)
            {
                InstanceManager.TaskManager.ReturnTask(speechTask);
            }
            speechTask = null;
        }
	}

	//------------------------------------------------------------------------------------------//
	protected override void Update()
    {
        base.Update();

        // Deferred clicks from toggle and fight callbacks are applied here, once per frame.
        Input_Update();

        // Tutorial step one waits here until the open animation ends, then advances to the speech.
        if (TutorialStep == ETutorialStep.WaitingForPopupToBeOpened && IsOpenAnimationDone())
        {
            AdvanceCurrentTutorialStep();
        }
    }

    /// <summary>
    /// Returns 0 when no UIPanel was found on this object.
    /// </summary>
    private int GetPanelDepth()
    {
        return panel == null ? 0 : panel.depth;
    }

	//------------------------------------------------------------------------------------------//
    private int CompareLines( Transform _left, Transform _right )
	{
		RankingLineWidget leftWidget = _left.GetComponent< RankingLineWidget >();
		RankingLineWidget rightWidget = _right.GetComponent< RankingLineWidget >();
		return leftWidget.GetRankIndex() - rightWidget.GetRankIndex();
	}

    //------------------------------------------------------------------------------------------//
    private void SetTab(ETab value)
    {
        switch(tab)
        {
            case ETab.FRIENDS:
                friendsBody.Hide();
                break;

            case ETab.PLAYERS:
                leaderboardBody.Hide();
                break;

            case ETab.FACTIONS_WAR:
                FactionsWarHideBody();
                break;

            case ETab.LEAGUES:
                LeaguesHideBody();
                break;
        }
          
        tab = value;

        switch(tab)
        {
            case ETab.FRIENDS:
                friendsBody.Show(panel);
                break;

            case ETab.PLAYERS:
                leaderboardBody.Show(panel);
                PopupLeagues.EnableConditions(leagueConditionsAnchorGO, false);
                break;

            case ETab.FACTIONS_WAR:
                FactionsWarShowBody();
                break;

            case ETab.LEAGUES:
                LeaguesShowBody();
                break;

        }
    }

    /// <summary>
    /// Only the factions-war tab shows the currency top bar.
    /// </summary>
    private bool AreCurrencyVisibleInTab(ETab tab)
    {
        return (tab == ETab.FACTIONS_WAR);
    }

    /// <summary>
    /// Returns null for NONE; callers skip the body in that case.
    /// </summary>
    private RankingsPopupTabBody GetTabBody(ETab tab)
    {
        RankingsPopupTabBody tabBody = null;

        switch (tab)
        {
            case ETab.FRIENDS: tabBody = friendsBody; break;
            case ETab.PLAYERS: tabBody = leaderboardBody; break;
            case ETab.FACTIONS_WAR: tabBody = factionsWarBody; break;
            case ETab.LEAGUES: tabBody = leaguesBody; break;
        }

        return tabBody;
    }

	//------------------------------------------------------------------------------------------//
    private void OnLeaderboardResponse( string action , JSONNode result )
    {
        switch (action)
        {
            case "/api/leaderboard/global":
                {
                    if (tab == ETab.PLAYERS && leaderboardBody.GetSubTab() == LeaderboardBody.ESubTab.GLOBAL)
                    {
						loadingSprite.SetActive(false);
						RefreshRankingLines(result);
						leaderboardBody.SetRank((string)result["rank"]);
					}
				}
                break;

            case "/api/leaderboard/local":
                {
                    if (tab == ETab.PLAYERS && leaderboardBody.GetSubTab() == LeaderboardBody.ESubTab.REGION)
                    {
						loadingSprite.SetActive(false);
						RefreshRankingLines(result);
						leaderboardBody.SetRank((string)result["rank"]);
					}
				}
                break;

            case "/api/leaderboard/friends":
                {
                    if (tab == ETab.FRIENDS)
                    {
                        Debug.Log(result.ToString());

                        RefreshRankingLines(result);
                        HideLoading();
                    }
                }
                break;
        }
    }


	//------------------------------------------------------------------------------------------//
    private void OnLeaderboardResponseError( string action , JSONNode result )
    {
        loadingSprite.SetActive(false);

		switch (action)
		{
            case "/api/leaderboard/global":
            {
                break;
            }
        }
    }

	//------------------------------------------------------------------------------------------//
	public void HideAllRankingLines()
    {
		foreach( RankingLineWidget line in rankingLines )
		{
			line.gameObject.SetActive( false );
		}
		leaderboardSize = 0;
	}
	
	//------------------------------------------------------------------------------------------//
	private void RefreshRankingLines( JSONNode result )
    {
        Debug.Log("RefreshRankingLines");

        // The prefab is active while cloning so new rows are created active; it is turned off
        // again after the loop.
        rankingLinePrefab.SetActive(true);

        Debug.Log(result.ToString());

		JSONArray current = result["current"].AsArray;
        JSONArray starting = result["starting"].AsArray;

        int currentCount = current.Count;
        leaderboardSize = currentCount;

		int startingCount = starting.Count;

        int userIndex = -1;
        string uidMine = InstanceManager.RequestNetwork.i_uid.ToString();

        List<JSONNode> finalCurrent = new List<JSONNode>();

        for (int i=0; i<currentCount; ++i)
        {
            string uid = (string)current[i]["uid"];
            if (uid == uidMine)
            {
                userIndex = i;
            }

            finalCurrent.Add(current[i]);
        }

        // The local row goes before the first entry whose score is at or below the player's elo,
        // so ties put the player first. With scores 1500, 1200, 900 and elo 1200 it goes in at
        // index 1. With elo 800 no entry qualifies, the count stays equal to currentCount, and the
        // row is appended.
        if (userIndex == -1)
        {
            long eloMine = InstanceManager.MyUserData.elo;

            JSONClass newMe = new JSONClass();
            newMe["uid"] = InstanceManager.RequestNetwork.i_uid.ToString();
            newMe["totalLoss"] = InstanceManager.MyUserData.totalLosses.ToString();
            newMe["name"] = InstanceManager.MyUserData.userName;
            newMe["score"] = eloMine.ToString();
            newMe["mostUsedShip"] = InstanceManager.MyUserData.currentShip.type;
            newMe["startingElo"] = "0";
            newMe["totalWin"] = InstanceManager.MyUserData.totalWins.ToString();
            newMe["countryCode"] = InstanceManager.MyUserData.country;
            
            if (currentCount > 0)
            {
                for (int i = 0; i < currentCount; ++i)
                {
                    long eloData = current[i]["score"].AsLong;

                    if (eloData <= eloMine)
                    {
                        finalCurrent.Insert(i, newMe);
                        break;
                    }
                }

                if (finalCurrent.Count == currentCount)
                {
                    finalCurrent.Add(newMe);
                }
            }
            else
            {
                finalCurrent.Add(newMe);
            }
        }

        currentCount = finalCurrent.Count;

        for( int i = 0; i < currentCount; i++ )
        {
            RankingLineWidget rankingLineWidget = null;

			// Existing pooled widgets are reused first; new ones are cloned under playersGrid only
			// when the pool is too short.
			if( i < rankingLines.Count )
			{
				rankingLineWidget = rankingLines[i];
				rankingLineWidget.gameObject.SetActive( true );
			}
			else
			{
				GameObject rankingLineGo = NGUITools.AddChild( playersGrid , rankingLinePrefab );
				if( rankingLineGo != null )
				{
					rankingLineWidget = rankingLineGo.GetComponent< RankingLineWidget >();
					rankingLines.Add( rankingLineWidget );
				}
			}
			
			if( rankingLineWidget != null )
			{
                // Index of this uid in "starting", or -1 when the player is not there; the loop
                // stops at the first match.
                int startingIndex = -1;

                string uid = (string)finalCurrent[i]["uid"];
                for (int j = 0; j < startingCount && startingIndex == -1; ++j)
                {
                    string uidStarting = (string)starting[j]["uid"];
                    if (uid == uidStarting)
                    {
                        startingIndex = j;
                    }
                }

                LeaderboardBody.ESubTab subTab = leaderboardBody.GetSubTab();

				// The row's rank is its position i in the final list, which includes the inserted
				// local row. The two flags tell the widget whether this is the global players view
				// or the friends view.
				rankingLineWidget.SetInfo( finalCurrent[i],
                    i, startingIndex,
                    (tab == ETab.PLAYERS && subTab == LeaderboardBody.ESubTab.GLOBAL),
					tab == ETab.FRIENDS );

                // Found by the uid stored on the bound widget, so userIndex also covers an
                // inserted local row; its score also updates the elo shown by the leaderboard
                // body.
                if (rankingLineWidget.uid == InstanceManager.RequestNetwork.i_uid)
                {
                    userIndex = i;
                    leaderboardBody.SetElo(finalCurrent[i]["score"]);
                }
			}
		}
		
		// Continues from the final count, so leftover pooled rows from a longer earlier list are
		// hidden.
		for( ; currentCount < rankingLines.Count ; currentCount++ )
		{
			rankingLines[ currentCount ].gameObject.SetActive( false );
		}

		grid.Reposition();
        rankingLinePrefab.SetActive(false);
		
		scroll.ResetPosition();

        // Moves the player's row about a third of the panel's height from the top. For example,
        // userIndex 10, cellHeight 80 and panel height 600 give 800 - 200 = 600. A result of zero
        // or less (rows near the top, or userIndex still -1) leaves the scroll at its reset
        // position.
        float moveRelativeValue = userIndex * grid.cellHeight - scroll.panel.height / 3;

        if (moveRelativeValue > 0)
        {
            scroll.MoveRelative(Vector3.up * moveRelativeValue);
        }

		scroll.RestrictWithinBounds( true );
	}

	//------------------------------------------------------------------------------------------//
	public void UpdateRankingLinesVisibility()
	{
		for( int i = 0 ; i < leaderboardSize ; i++ )
		{
			float dist = Vector3.Distance( anchor.transform.position , rankingLines[  i ].transform.position );
			rankingLines[ i ].gameObject.SetActive( dist < rankingLineDistances );
		}

		if( leaderboardSize > 0 )
		{
			rankingLines[ 0 ].gameObject.SetActive( true );
			rankingLines[ leaderboardSize - 1 ].gameObject.SetActive( true );
		}
	}
	
    //------------------------------------------------------------------------------------------//
    public void OnFightBtn()
    {
        Input_OnFightBtnClicked();
    }

    /// <summary>
    /// In Normal mode with leagues on, a player fighting in a league or needing to fight PvP can
    /// start a fight only if more than 300 units of server time remain before timeOver. The
    /// remaining time is clamped at 0. A timeOver of 0 skips the check. For example, timeOver 1000
    /// at server time 800 leaves 200, so a warning popup is queued instead of the fight.
    /// </summary>
    private void ProcessFightBtnClicked()
    {
		bool canFightBTW = true;
		if( mode == EMode.Normal && InstanceManager.Config.UseLeagues() )
		{
			LeaguesManager.LeagueData _mPlayerLData = InstanceManager.LeaguesManager.GetLeagueData();
			if( _mPlayerLData.state == LeaguesManager.EState.FIGHTING_IN_A_LEAGUE || _mPlayerLData.state == LeaguesManager.EState.YOU_NEED_TO_FIGHT_PVP )
			{
				if( _mPlayerLData.timeOver != 0d )
				{
					float tiempoRestante = (float)(_mPlayerLData.timeOver - InstanceManager.RequestNetwork.GetServerTime());
					tiempoRestante = Mathf.Max( 0f , tiempoRestante );
					canFightBTW = (tiempoRestante > 300f);
				}
			}
		}

		if( canFightBTW )
		{
            if (InstanceManager.FlowManager != null)
            {
                FlowSceneController controller = InstanceManager.FlowManager.GetFlowSceneController();
                if (controller != null)
                {
                    controller.PvP_OnFight();
                }
            }
		}
		else
		{
			PopupMessage popupMessage = InstanceManager.PopupFactory.GetPopupMessage();
			SSString title = SSString.GetSSStringTemp( 0 );
			title.Tid = "TID_PVP_LEAGUE_ALMOST_OVER_WARNING_NAME";
			SSString message = SSString.GetSSStringTemp( 1 );
			message.Tid = "TID_PVP_LEAGUE_ALMOST_OVER_WARNING_DESC";
			popupMessage.SetupMessage( title , message );
			InstanceManager.PopupManager.EnqueuePopup( popupMessage );
		}
    }

	//------------------------------------------------------------------------------------------//
	private void LeaguesCancelFeature()
	{
		// The factions tab takes the leagues tab's position, so it fills the slot the hidden
		// leagues tab leaves.
		if( factionsWarTab != null )
		{
			factionsWarTab.transform.localPosition = leaguesTab.transform.localPosition;
		}

		if( leaguesTab != null )
		{
			NGUITools.SetActiveSelf( leaguesTab.gameObject , false );
		}

		if( leaguesBody != null )
		{
			NGUITools.SetActiveSelf( leaguesBody.gameObject , false );
		}
	}

	//------------------------------------------------------------------------------------------//
	private void LeaguesShowBody()
	{
        // Setup runs on every show, before Show, so the body always refers to this popup.
        if (leaguesBody != null)
        {
		    leaguesBody.Setup( this );
		    leaguesBody.Show( panel );
        }
	}

	//------------------------------------------------------------------------------------------//
	private void LeaguesHideBody()
	{
        if (leaguesBody != null)
        {
		    leaguesBody.Hide();
        }
	}

    //------------------------------------------------------------------------------------------//
    private void FactionsWarCancelFeature()
    {
        if (factionsWarTab != null)
        {
            NGUITools.SetActiveSelf(factionsWarTab.gameObject, false);
        }

        if (factionsWarBody != null)
        {
            NGUITools.SetActiveSelf(factionsWarBody.gameObject, false);
        }
    }

    //------------------------------------------------------------------------------------------//
    private void FactionsWarShowBody()
    {
        // Setup runs on every show, before Show, the same as the leagues body.
        if (factionsWarBody != null)
        {
            factionsWarBody.Setup(this);
            factionsWarBody.Show(panel);
        }
    }

    //------------------------------------------------------------------------------------------//
    private void FactionsWarHideBody()
    {
        if (factionsWarBody != null)
        {
            factionsWarBody.Hide();
        }
    }

	//------------------------------------------------------------------------------------------//
	private void SetLoadingIsVisible( bool _value )
	{
        if (loadingSprite != null)
        {
		    loadingSprite.SetActive( _value );
        }
	}

    //------------------------------------------------------------------------------------------//
	public override void OnBackPressed()
    {
        bool closePopup = base.m_bCanBeClosedWIthBackButton;

        RankingsPopupTabBody tabBody = GetTabBody(tab);
        if (tabBody != null)
        {
            // if not processed, use default one
            closePopup = !tabBody.OnBackPressed();
        }

        if (closePopup == true)
        {
            OnCloseBtn();
        }
    }

	//------------------------------------------------------------------------------------------//
	public void OnCloseBtn()
    {
        if (camera3D != null)
        {
            camera3D.enabled = true;
            camera3D = null;
        }

        Close(false);

        if( InstanceManager.LeaguesManager.IsInfoAvailable() )
		{
			if (InstanceManager.LeaguesManager.GetLeagueData().state == LeaguesManager.EState.MAINTENANCE)
			{
				InstanceManager.LeaguesManager.ResetInfo();
			}
		}
    }

    //------------------------------------------------------------------------------------------//
    protected override void ExtendedClose()
    {
        base.ExtendedClose();
        if (camera3D != null)
        {
            camera3D.enabled = true;
            camera3D = null;
        }

        if (topUI != null)
        {
            topUI.gameObject.SetActive(true);
        }
    }

    //------------------------------------------------------------------------------------------//
    public void SetIsLocked(bool _value)
    {
        bool bIsActive = (_value == false);

        if (_value == true)
        {
            UISceneController.Instance.LockUI();
        }
        else
        {
            UISceneController.Instance.UnlockUI();
        }

        if (closeBtn != null)
        {
            closeBtn.isEnabled = bIsActive;
        }

        RankingsPopupTabBody tabBody = GetTabBody(tab);
        if (tabBody != null)
        {
            tabBody.SetIsLocked(_value);
        }
    }

    //------------------------------------------------------------------------------------------//
    public void SetMode(EMode _value)
    {
        EMode oldMode = mode;

        switch (mode)
        {
            case EMode.Locked:
                {
                    SetIsLocked(false);
                }
                break;

            case EMode.TeachFight:
                {
                    SetIsLocked(false);
                    UISceneController.Instance.HideTutorialArrow();
                }
                break;
        }

        mode = _value;

        switch (mode)
        {
            case EMode.Locked:
                {
                    SetIsLocked(true);
                }
                break;

            case EMode.TeachFight:
                {
                    if (oldMode != mode)
                    {
                        SetIsLocked(true);
                    }

                    RankingsPopupTabBody tabBody = GetTabBody(tab);
                    if (tabBody != null)
                    {
                        tabBody.SetFightButtonState(RankingsPopupTabBody.EFigthButtonState.ArrowPointed);
                    }
                }
                break;
        }
    }

    //------------------------------------------------------------------------------------------//
    public void ShowLoading()
    {
        SetLoadingIsVisible(true);
    }

    //------------------------------------------------------------------------------------------//
    public void HideLoading()
    {
        SetLoadingIsVisible(false);
    }

    //------------------------------------------------------------------------------------------//
    public bool IsLoadingOn()
    {
        return loadingSprite != null ? loadingSprite.activeSelf : false;
    }

    //------------------------------------------------------------------------------------------//
    private void Input_AddTab(ETab _tab, GameObject _tabGO)
    {
        UIToggle uiToggle = null;

        if (_tabGO != null)
        {
            uiToggle = _tabGO.GetComponent< UIToggle >();
        }

        if (uiToggle != null)
        {
            if (toggles == null)
            {
                toggles = new Dictionary<UIToggle, ETab>();
            }
            toggles.Add(uiToggle, _tab);

            uiToggle.toggleWhenClicked = false;
            EventDelegate.Add(uiToggle.onChange, Input_OnToggleClicked);
        }
    }

    private void Input_OnFightBtnClicked()
    {
        fightBtnClicked = true;
    }

    /// <summary>
    /// A fight click wins over a tab click in the same frame and drops the pending tab click. A tab
    /// click turns off the current tab's toggle, turns on the clicked one, switches the body and
    /// updates the currency bar.
    /// </summary>
    private void Input_Update()
    {
        if (fightBtnClicked)
        {
            ProcessFightBtnClicked();

            fightBtnClicked = false;
            toggleClicked = null;
        }
        else if (toggleClicked != null)
        {
            // a toggle must be un-toggled
            UIToggle toggleToBeTurnedOff = Input_TabToToggle(tab);
            if (toggleToBeTurnedOff != null)
            {
                toggleToBeTurnedOff.value = false;
            }

            // set new tab and toggle
            ETab tabClicked = Input_ToggleToTab(toggleClicked);
            Debug.Log("Tab clicked " + tabClicked);
            toggleClicked.value = true;
            SetTab(tabClicked);

            if (topUI != null)
            {
                topUI.gameObject.SetActive(AreCurrencyVisibleInTab(tabClicked));
            }

            toggleClicked = null;
        }
    }

    /// <summary>
    /// Returns NONE for a toggle that was never registered.
    /// </summary>
    private ETab Input_ToggleToTab(UIToggle _value)
    {
        ETab value = ETab.NONE;

        if (toggles != null && toggles.ContainsKey(_value) == true)
        {
            value = toggles[_value];
        }

        return value;
    }

    /// <summary>
    /// Returns the first toggle registered for the tab, or null.
    /// </summary>
    private UIToggle Input_TabToToggle(ETab _value)
    {
        UIToggle toggle = null;
        
        if (toggles != null)
        {
            foreach (KeyValuePair<UIToggle, ETab> pair in toggles)
            {
                if (pair.Value == _value)
                {
                    toggle = pair.Key;
                    break;
                }
            }
        }

        return toggle;
    }

    /// <summary>
    /// Events with value false are ignored; these include the ones Input_Update raises when it
    /// turns the old toggle off. Clicking the tab already shown is ignored too. The local tab
    /// shadows the field, hence this.tab.
    /// </summary>
    private void Input_OnToggleClicked()
    {
        UIToggle toggle = UIToggle.current;

        if (toggle.value == false)
        {
            return;
        }

        ETab tab = Input_ToggleToTab(toggle);

        if (tab != this.tab)
        {
            toggleClicked = toggle;
            InstanceManager.AudioManager.PlayClip("sfx/Click_B", 1f);
        }
    }

    private void TutorialFactionsWars_Start()
    {
        // The first step: Update moves on from it only after the open animation is done.
        TutorialStep = ETutorialStep.WaitingForPopupToBeOpened;
    }

    /// <summary>
    /// Only entering ShowingSpeech has an effect; the speech's completion callback advances the
    /// step to Done.
    /// </summary>
    private void TutorialFactionsWars_SetTutorialStep(ETutorialStep _old, ETutorialStep _new)
    {
        switch (_new)
        {
            case ETutorialStep.ShowingSpeech:
                ShowSpeech("speech_tutorial_factionsWar");
                break;
        }
    }

    /// <summary>
    /// WaitingForPopupToBeOpened leads to ShowingSpeech, which leads to Done; any other step gives
    /// None.
    /// </summary>
    private ETutorialStep TutorialFactionsWars_GetNextTutorialStep(ETutorialStep _step)
    {
        ETutorialStep step = ETutorialStep.None;

        switch (_step)
        {
            case ETutorialStep.WaitingForPopupToBeOpened:
                step = ETutorialStep.ShowingSpeech;
                break;

            case ETutorialStep.ShowingSpeech:
                step = ETutorialStep.Done;
                break;
        }

        return step;
    }

    private void TutorialFactionsWars_Finish()
    {
        // Update exclamations mark
        ExclamationMarkController.UpdateLocationExclamationsMarkViews(ExclamationMarkController.ELocation.ARENA_MAJOR_UPDATE);
    }

    private void ShowSpeech(string _speechSku)
    {
        // A previous speech task goes back to the task manager before a new one is requested, so
        // only one is held.
        if (speechTask != null)
        {
            InstanceManager.TaskManager.ReturnTask(speechTask);
        }

        speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(_speechSku, RulesManager.ESpeechPage.P1);
        if (speechTask != null)
        {
            speechTask.CurtainType = SpeechPlayerMission.ECurtainType.BlurFade;
            speechTask.Perform(new EventDelegate.Callback(OnSpeechDone), null);
        }
    }

    /// <summary>
    /// Returning the task before advancing matters: advancing from ShowingSpeech reaches Done,
    /// which finishes the tutorial.
    /// </summary>
    private void OnSpeechDone()
    {
        if (speechTask != null)
        {
            InstanceManager.TaskManager.ReturnTask(speechTask);
            speechTask = null;
        }

        AdvanceCurrentTutorialStep();
    }

} // class RankingsPopup
