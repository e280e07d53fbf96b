/*
 * Hosts the leagues popup inside a rankings tab and keeps it in step with league data from
 * LeaguesManager. Show creates the popup once and marks the body as waiting. Update then shows a
 * loading indicator and requests the info if it is neither available nor on its way; once the info
 * arrives, it fills the popup according to the league state and wires the fight button. While not
 * waiting, it refreshes the remaining time each frame, and a forceReload flag on the popup
 * restarts the wait. Hide destroys the popup, so the next Show builds a new one.
 */
using UnityEngine;

public class LeaguesBody : RankingsPopupTabBody
{
	public GameObject popupLeaguesPrefab;
	
	private PopupLeagues popupLeagues;
	private bool waitingForInfo;
	
	public override void OnDestroy ( )
	{
		base.OnDestroy();
	}

	void Update ( )
	{
		if ( popupLeagues != null && waitingForInfo )
		{
			if ( !IsLoadingOn() )
			{
				ShowLoading();
			}
		
			if ( !InstanceManager.LeaguesManager.IsInfoAvailable() )
			{
				// A request is sent only when none is in flight, since this check runs every
				// frame.
				if ( !InstanceManager.LeaguesManager.IsInfoIncomming() )
				{
					InstanceManager.LeaguesManager.RequestInfo();
				}
			}
			else
			{
				waitingForInfo = false;
				
				if ( IsLoadingOn() )
				{
					HideLoading();
				}
				
				LeaguesManager.LeagueData leagueData = InstanceManager.LeaguesManager.GetLeagueData();
				switch ( InstanceManager.LeaguesManager.GetState() )
				{
					case LeaguesManager.EState.YOU_NEED_TO_FIGHT_PVP:
					{
						// Showing the general info clears the new-season flag and arms the join
						// view for a later reload.
						popupLeagues.Populate_LeaguesInfo();
						InstanceManager.LeaguesManager.SetNewSeassonJustStarted(false);
						InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup(true);
					}
					break;
					case LeaguesManager.EState.FIGHTING_IN_A_LEAGUE:
					{
						// A new season first shows the general info and arms the join flag, so the
						// next reload shows the join view. After that, the ranking or a promotion
						// view appears, and a league change is marked as notified so it is shown
						// once.
						if ( InstanceManager.LeaguesManager.IsNewSeassonJustStarted() )
						{
							InstanceManager.LeaguesManager.SetNewSeassonJustStarted(false);
							popupLeagues.Populate_LeaguesInfo();
							InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup(true);
						}
						else if ( InstanceManager.LeaguesManager.IsShowYouAreInXLeaguePopup() )
						{
							InstanceManager.LeaguesManager.SetShowYouAreInXLeaguePopup(false);
							popupLeagues.Populate_JoinLeague(leagueData.leagueSku, leagueData.myScore);
						}
						else
						{
							LeaguesManager.ELeagueChange leagueChanged = InstanceManager.LeaguesManager.IsLeagueChanged();

							if ( leagueChanged == LeaguesManager.ELeagueChange.NO_CHANGE )
							{
								popupLeagues.Populate_Ranking(leagueData);
							}
							else if ( leagueChanged == LeaguesManager.ELeagueChange.PROMOTED )
							{
								popupLeagues.Populate_PromotionUp(leagueData.leagueSku, true);
								InstanceManager.LeaguesManager.MarkLeaguePromotedOrDevotedAsNotified();
							}
							else if ( leagueChanged == LeaguesManager.ELeagueChange.DEVOTED )
							{
								popupLeagues.Populate_PromotionUp(leagueData.leagueSku, false);
								InstanceManager.LeaguesManager.MarkLeaguePromotedOrDevotedAsNotified();
							}
						}
					}
					break;
					case LeaguesManager.EState.LEAGUE_EXPIRED:
					{
						popupLeagues.Populate_SessionEnd(leagueData.expiredLeagueSku, leagueData.expiredSeasonSku, leagueData.expiredSeasonPosition, leagueData.expiredSeasonScore);
					}
					break;
					case LeaguesManager.EState.MAINTENANCE:
					{
						popupLeagues.Populate_MaintenancePage();
					}
					break;
				}

				VALLARAButton fightButton = popupLeagues.GetFightButton();
				if ( fightButton != null )
				{
					SetFightButton(fightButton);
				}
			}
		}
		
		if ( popupLeagues != null && !waitingForInfo )
		{
			popupLeagues.UpdateLeagueTimeLeft();
			
			if ( popupLeagues.forceReload )
			{
				// The flag is cleared here so a single reload request restarts the wait only once.
				popupLeagues.forceReload = false;
				waitingForInfo = true;
			}
		}
	}
	
	public override void Show(UIPanel _panelParent)
	{
		base.Show(_panelParent);
		
		waitingForInfo = true;

		if ( popupLeagues == null )
		{
			GameObject popupLeaguesGO = NGUITools.AddChild(gameObject, popupLeaguesPrefab);
			popupLeagues = popupLeaguesGO.GetComponent<PopupLeagues>();
			popupLeagues.SetOnFightBtn(OnFightBtn);
		}
	}
	
	public override void Hide()
	{
		NGUITools.DestroyAllChildren(gameObject.transform, false);
		popupLeagues = null;
		
		base.Hide();
	}
	
	public VALLARAButton GetFightButton()
	{
		return (popupLeagues != null) ? popupLeagues.GetFightButton() : null;
	}
}
