/*
 * Base scene controller for a battle. It is an event listener whose authorization, activation,
 * hazard, end-of-fight and lookup hooks all do nothing or return null or false here, so real
 * behaviour comes from whatever overrides them. It holds a BattleState, an AuthorizationService
 * reference and a Traveler set through SetTraveler. Its own logic is limited to three things: the
 * league-aware PvPPlayerInfo helpers, the player id lookup and ActionBetweenShips, which copies a
 * cloak change from a DeltaState onto two ships.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using GameMessage;

public class SceneManager : MonoBehaviour, EventListener  {
	public enum ErrorCode {
		NO_ERROR,
		DESTROYED,
		STUNNED,
		NO_ENERGY,
		INVALID_SUBJECT,
		INVALID_TARGET
	}

	// Authorization
	private Traveler traveler;
	public AuthorizationService authorizationService;
	/// <summary>
	/// Created with the component, so it is never null unless something reassigns it.
	/// </summary>
	public BattleState battleState = new BattleState();

	public class ActivateReturnParameters {
		public int nextDroneId;
		public int defenseDrone;
		public List<int> hits = new List<int>();
		public List<int> defenseDrones = new List<int>();
	}
	
	/// <summary>
	/// One player's ranking after a fight. League fields take precedence over global rank and ELO
	/// whenever they are filled in, as the helpers below decide.
	/// </summary>
	public class PvPPlayerInfo {
		public long globalRank;
		public int currentELO;
		public int deltaELO;
		public long currentLeagueScore;
		public int deltaLeagueScore;
		public string currentLeague;
		public long leagueRank;

		public void Setup(long globalRank, int currentELO, int deltaELO, long currentLeagueScore, int deltaLeagueScore, string currentLeague, long leagueRank) {
			this.globalRank = globalRank;
			this.currentELO = currentELO;
			this.deltaELO = deltaELO;
			this.currentLeagueScore = currentLeagueScore;
			this.deltaLeagueScore = deltaLeagueScore;
			this.currentLeague = currentLeague;
			this.leagueRank = leagueRank;
		}

		// Helpers
		public bool UseLeagueRank() {
			// A null or empty league name means the player has no league, so GetRank falls back to
			// globalRank.
			return !string.IsNullOrEmpty(currentLeague);
		}

		public bool UseLeagueScoreAsScore() {
			// -1 marks "no league score". Any other value, including 0, makes GetCurrentScore and
			// GetDeltaScore use the league fields; for example, currentLeagueScore -1 with
			// currentELO 1200 gives a score of 1200.
			return currentLeagueScore != -1;
		}

		public bool HasPromoted() {
			// Promotion means the reported league equals the next league sku from LeaguesManager.
			// Without a league, or while league data is unavailable, the answer is false.
			if (UseLeagueRank() && InstanceManager.LeaguesManager.IsInfoAvailable()) {
				if (currentLeague == InstanceManager.LeaguesManager.GetLeagueData().nextLeagueSku) {
					return true;
				}
			}
			return false;
		}

		public bool HasDemoted() {
			if (UseLeagueRank() && InstanceManager.LeaguesManager.IsInfoAvailable()) {
				// Demotion is inferred: the reported league is neither the current nor the next
				// league sku, so any other sku counts as a drop.
				if (currentLeague != InstanceManager.LeaguesManager.GetLeagueData().leagueSku && currentLeague != InstanceManager.LeaguesManager.GetLeagueData().nextLeagueSku) {
					return true;
				} 
			}
			return false;
		}

		public long GetRank() {
			return UseLeagueRank() ? leagueRank : globalRank;
		}

		public long GetCurrentScore() {
			return UseLeagueScoreAsScore() ? currentLeagueScore : currentELO;
		}

		public int GetDeltaScore() {
			return UseLeagueScoreAsScore() ? deltaLeagueScore : deltaELO;
		}
	}

	public enum HazardCommand {
		UNKNOWN,
		START,
		END,
		ACTIVITY
	}

	public virtual bool IsOnline() { return false; }

	protected virtual void OnDestroy() {}

	// Authorization
	public virtual void AuthActivateRoom(RoomView room) {}
	public virtual void AuthActivateRoomOn(RoomView room, ShipView onShip) {}
	public virtual void AuthActivateRoomOn(RoomView room, RoomView onRoom) {}
	public virtual void AuthActivateRoomOn(RoomView room, DroneView onDrone) {}
	public virtual void AuthDroneShoot(DroneModel drone) {}

	public virtual void SetupOnlinePlayer(long who, ShipData what, bool isBot=false, string aiSku="") {}
	public virtual void StartEvent() {}
	public virtual void ActivateSomething(long who, int what, DeltaState _deltaState) {}
	public virtual void ActivateSomethingError(long who, int what, DeltaState _deltaState, ErrorCode error) {}
	public virtual void ActivateSomethingOn(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState) {}
	public virtual void ActivateSomethingOnError(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, ErrorCode error) {}
	public virtual void DelayedAction (long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, GameMessage.Delayed.DelayedOrigin origin) {}
	public virtual void HazardAction(string hazard_sku, HazardCommand command, DeltaState _deltaState = null) {}
	public virtual void EndFight(long winnerID, int reason, PvPPlayerInfo pvpUserInfo = null, PvPPlayerInfo pvpRivalInfo = null) {}
	public virtual void NetFailure() {}
	public virtual ShipController GetEnemyShip(long me) { return null; }
	public virtual ShipController GetShipById(long id) { return null;	}
	public virtual GameObject GetRandomTarget(long me) { return null; }
	
	public virtual void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
	}

	/// <summary>
	/// Defaults to the network user id i_uid from RequestNetwork.
	/// </summary>
	public virtual long GetCurrentPlayerId() {
		return InstanceManager.RequestNetwork.i_uid;
	}
	
	// NETWORKING v2
	public virtual string GetInfoPackage() {
		return null;
	}
	
	public virtual void SetTraveler(Traveler _traveler) {
		traveler = _traveler;
	}
	public virtual Traveler GetTraveler () {
		return traveler;
	}
	public virtual GameObject GetTempObjectsRoot () {
		return null;
	}

	/// <summary>
	/// Applies only the cloak part of a delta. When the entry for the first ship's owner has Cloak
	/// set to True or False, that ship's Cloaked flag follows it, and the other ship may shoot only
	/// while the first is uncloaked. For example, Cloak True gives Cloaked true and
	/// otherShip.CanShoot false. Cloak None, a missing owner entry or a null argument changes
	/// nothing.
	/// </summary>
	public void ActionBetweenShips(ShipModel _ship, ShipModel _otherShip, DeltaState _deltaState, GameMessage.Delayed.DelayedOrigin _origin) {
		if(_deltaState != null && _ship != null && _otherShip != null) {
			long lClientId = _ship.owner;

			if(_deltaState.usersDelta.ContainsKey(lClientId) && _deltaState.usersDelta[lClientId].Cloak != UserDelta.EBool.None) {
				_ship.Cloaked = _deltaState.usersDelta[lClientId].GetCloakAsBool();
				_otherShip.CanShoot = !_ship.Cloaked;
			}
		}	
	}
}
