/*
 * Keeps the client-side state of a player's faction wars: the war the user has joined, the next
 * war open for joining, and a per-faction profile score. Network responses are parsed from JSON
 * into War objects, which rank participants, map each faction to reward levels and turn a score
 * into a list of reward skus. Update drives the user-war fetch: once config is ready, factions are
 * enabled and the user is logged in, it requests the war when none is ready and requests it again
 * when a war seen as Running becomes Expired. Each request sets a waiting flag, and the matching
 * response handler clears it and sets the ready flag. Profile_LoadData must run before
 * Profile_AddScore, because scores are only added to skus it stored.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
// simplied data for each faction participanting this war
// use to calcualte war winner and currencies earned

public class FactionsManager
{
	
	
	/// <summary>
	/// Set by UserWar_Request and cleared by UserWar_OnRequestResponse, so a second request is not
	/// sent while one is pending.
	/// </summary>
	public bool UserWar_IsWaitingForRequest { get; set; }
	public bool UserWar_IsReady { get; set; }
	/// <summary>
	/// Running and Expired both need UserWar_IsReady, so while a request is pending the old war
	/// object reports neither state.
	/// </summary>
	public bool UserWar_IsRunning { get { return userWar != null && UserWar_IsReady && userWar.GetEState() == FactionsManager.War.EState.Running; } }
	public bool UserWar_IsExpired { get { return userWar != null && UserWar_IsReady && userWar.GetEState() == FactionsManager.War.EState.Expired; } }                           
	
	/// <summary>
	/// Unlike Running and Expired, this ignores the ready flag; it is true with no war object or
	/// when TimeOverAt is 0, as after Reset or after a response with no timeOver.
	/// </summary>
	public bool UserWar_IsNone { get { return userWar == null || userWar.GetEState() == FactionsManager.War.EState.None; } }         
	
	/// <summary>
	/// The state Update last recorded, used to catch the Running to Expired change once;
	/// UserWar_Reset and UserWar_OnRequestResponse put it back to None.
	/// </summary>
	private FactionsManager.War.EState UserWar_LastState { get; set; }
	
	/// <summary>
	/// Server time of the last user-war response, compared by UserWar_IsCacheObsolete against the
	/// configured cache time.
	/// </summary>
	public double UserWar_LatestDataAt  { get; set; }
	
	public class War
	{
		public enum EState
		{
			None,
			Running,
			Expired
		};
		
		public string Id      { get; set; }
		public string Sku     { get; set; }
		/// <summary>
		/// Seconds, converted from the milliseconds in the JSON; 0 means no war, which GetEState
		/// reports as None.
		/// </summary>
		public double TimeOverAt { get; set; }                                                                                
		                                
		/// <summary>
		/// Clamped at zero, so with TimeOverAt 1000 and a server time of 1200 this returns 0, not
		/// -200.
		/// </summary>
		public double TimeLeft { get { double now = InstanceManager.RequestNetwork.GetServerTime();
					double delta = TimeOverAt - now;
					
					if(delta < 0)
					{
						delta = 0;
					}
					
					return delta; } }        
		
		
	
		private long userScore;
		/// <summary>
		/// The setter caps the value at the Score of the last reward level for the user's faction
		/// and so treats that list as ascending; with levels 100, 250, 500, setting 620 stores 500.
		/// With no rewards for the user faction the value is stored as given.
		/// </summary>
		public long UserScore 
		{
			get
			{
				return userScore;
			}
			set
			{
				userScore = value;
				
				List< RulesManager.FactionWarScoreRewardLevel > userFactionRewards = GetRewardsPerUserFaction();
				
				if(userFactionRewards != null && userFactionRewards.Count > 0)
				{
					long maxScore = userFactionRewards[userFactionRewards.Count -1].Score;
					if(userScore > maxScore)
					{
						userScore = maxScore;
					}
				}
			}                      
		}
		
		public class Participant
		{
			public string Sku      { get; set; }
			public long Score   { get; set; }
			public long Members { get; set; }

			public void Setup(string _sku, long _score, long _members)
			{
				Sku     = _sku;
				Score   = _score;
				Members = _members;
			}

		}

		/// <summary>
		/// Participants keyed by sku; created on the first participant LoadData reads and cleared,
		/// not dropped, by Reset.
		/// </summary>
		private Dictionary<string, Participant> participants;
		/// <summary>
		/// Cached ranking holding the same Participant objects as the dictionary, so a score change
		/// shows at once but the order only changes after UpdateParticipantsSortedByAscendentScore;
		/// Reset sets it to null so it is rebuilt.
		/// </summary>
		private List<Participant> participantsSortedByScore;
		
		public long UserScoreForFaction { get; set; }
		public string UserFactionSku { get; set; }

		/// <summary>
		/// Faction sku to its reward levels, filled by CalculateRewards.
		/// </summary>
		public Dictionary<string, List<RulesManager.FactionWarScoreRewardLevel>> rewards;
		
		public War()
		{
			
		}
		
		/// <summary>
		/// Clears loaded data but keeps the two dictionaries allocated for reuse; UserScore goes
		/// through its setter, which with value 0 is never capped.
		/// </summary>
		public void Reset()
		{
			Id             = null;
			Sku            = null;
			TimeOverAt     = 0;
			if(participants != null)
			{
				participants.Clear();
			}
			
			participantsSortedByScore = null;
			
			UserScore      = 0;
			UserFactionSku = null;
			
			if(rewards != null)
			{
				rewards.Clear();
			}
			
		}
		
		public void Destroy()
		{
			Reset();
			participants = null;
			rewards = null;
		}
		
		/// <summary>
		/// Order matters: participants and Sku must be loaded before CalculateRewards, and rewards
		/// must exist before UserScore is set, since the setter caps against them.
		/// </summary>
		public void LoadData(JSONNode _data)
		{
			Reset();
			
			if(_data != null)
			{
				
				Id = _data["id"];
				Sku        = _data["sku"];
				
				long timeOverAtMilliseconds = _data["timeOver"].AsLong;
				// Integer division drops the sub-second part: 1500999 ms becomes 1500.
				TimeOverAt = timeOverAtMilliseconds / 1000;
				
				JSONArray participantsData = _data["participants"] as JSONArray;
				if(participantsData != null)
				{
					int length = participantsData.Count;
					for(int i = 0; i < length; i++)
					{
						JSONNode _participantData = participantsData[i];
						if(_participantData != null)
						{
							if(participants == null)
							{
								participants = new Dictionary<string, Participant>();
							}
							
							string   _participantSku     = _participantData["sku"];
							long     _participantScore   = _participantData["score"].AsLong;
							long     _participantMembers = _participantData["members"].AsLong;
							
							// On a duplicate sku the first entry is kept and the later one only
							// logged.
							if(participants.ContainsKey(_participantSku))
							{
								LogError("The war already contains the participant " + _participantSku);
							}
							else
							{
								Participant newParticipant = new Participant();
								newParticipant.Setup(_participantSku, _participantScore, _participantMembers);
								participants.Add(_participantSku, newParticipant);
							}
						}
					}
				}

				UserFactionSku = _data["factionSku"];

				CalculateRewards();
				
				// Without a faction sku the user scores are not read and UserScore stays 0 from
				// Reset.
				if(!string.IsNullOrEmpty(UserFactionSku))
				{
					UserScore      = _data["score"].AsLong;
					UserScoreForFaction = _data["scoreForFaction"].AsLong;
				}
			}
		}
		
		/// <summary>
		/// None when TimeOverAt is 0 or less, otherwise Running while TimeLeft is above zero and
		/// Expired once it hits zero.
		/// </summary>
		public EState GetEState()
		{
			EState result = EState.None;
			
			if(TimeOverAt > 0)
			{
				result = TimeLeft > 0 ? EState.Running : EState.Expired;
			}
			
			return result;
		}

		public Dictionary<string, Participant> Participants { get { return participants; } }
		
		/// <summary>
		/// Re-sorts in place only if the cache exists; otherwise the next
		/// GetParticipantsSortedByAscendentScore builds a fresh list.
		/// </summary>
		public void UpdateParticipantsSortedByAscendentScore()
		{
			if(participantsSortedByScore != null)
			{
				participantsSortedByScore.Sort(SortParticipantsByAscendentScore);
			}
		}
		
		/// <summary>
		/// Built on first use and then reused; null while there are no participants, so it is
		/// rebuilt on later calls.
		/// </summary>
		public List<Participant> GetParticipantsSortedByAscendentScore()
		{
			if(participantsSortedByScore == null)
			{
				participantsSortedByScore = GetParticipants(SortParticipantsByAscendentScore);
			}
			return participantsSortedByScore;
		}

		/// <summary>
		/// Returns a new list in dictionary order, sorted only when a comparison is given; null
		/// when no participants were loaded.
		/// </summary>
		public List<Participant> GetParticipants(System.Comparison<Participant> _comparison = null)
		{
			List<Participant> participantsList = null;
			if(participants != null)
			{
				participantsList = new List<Participant>();
				foreach(KeyValuePair<string, Participant> kvp in participants)
				{
					participantsList.Add(kvp.Value);
				}

				if(_comparison != null)
				{
					participantsList.Sort(_comparison);
				}
			}
			
			return participantsList;
		}
		
		/// <summary>
		/// Follows the sku order from the war definition; a sku with no loaded participant is
		/// logged and skipped, so later entries move up an index. Returns null when nothing
		/// matches.
		/// </summary>
		public List<Participant> GetParticipantInOrderDefinedByWar()
		{
			List<Participant> result = null;
			if(participants != null && Sku != null)
			{
				DefinitionNode war = DefinitionsManager.Instance.GetDefinitionFromCategory("factionWars", Sku);
				if(war != null)
				{
					List<string> IdBaseParticipantOrder = RulesManager.Instance.FactionWars_GetParticipantSkus(war);
					if(IdBaseParticipantOrder != null)
					{
						int length = IdBaseParticipantOrder.Count;
						for(int i = 0; i < length; i++)
						{
							string sku = IdBaseParticipantOrder[i];
							if(participants.ContainsKey(sku))
							{
								if(result == null)
								{
									result = new List<Participant>();
								}
								
								result.Add(participants[sku]);
							}
							else
							{
								LogError("No Participant found for sku " + sku);
							}
						}
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Puts higher scores first: scores 80 and 50 return -1, so 80 is placed before 50. Equal
		/// scores put the user's faction first, other ties compare as 0, and null entries go last.
		/// </summary>
		private int SortParticipantsByAscendentScore(Participant _p1, Participant _p2)
		{
			int compareResult = 0;
			if(_p1 != null || _p2 != null)
			{
				if(_p1 == null)
				{
					compareResult = 1;
				}
				else if(_p2 == null)
				{
					compareResult = -1;
				}
				else if(_p1.Sku != _p2.Sku)
				{
					if(_p1.Score < _p2.Score)
					{
						compareResult = 1;
					}
					else if(_p1.Score > _p2.Score)
					{
						compareResult = -1;
					}
					else if(_p1.Score == _p2.Score)
					{
						if(_p1.Sku == UserFactionSku)
						{
							compareResult = -1;
						}
						else if(_p2.Sku == UserFactionSku)
						{
							compareResult = 1;
						}
					}
				}
			}
			
			return compareResult;
		}
		
		/// <summary>
		/// Index 0 of the ranking is the highest score, and on a tie the comparator puts the user's
		/// faction there.
		/// </summary>
		public string GetCurrentWinnerFactionSku()
		{
			string result = null;
			if(participants != null)
			{
				List<Participant> participantsSortedByScore = GetParticipantsSortedByAscendentScore();
				if(participantsSortedByScore != null && participantsSortedByScore.Count > 0)
				{
					result = participantsSortedByScore[0].Sku;
				}
			}
			
			return result;  
		}
		
		/// <summary>
		/// A tie for the top score still counts as leading for the user, since the comparator ranks
		/// the user's faction first among equals.
		/// </summary>
		public bool IsUserFactionInTheLead()
		{
			bool result = false;
			if(UserFactionSku != null)
			{
				List<Participant> participantsSortedByScore = GetParticipantsSortedByAscendentScore();
				if(participantsSortedByScore != null && participantsSortedByScore.Count > 0)
				{
					result = (participantsSortedByScore[0].Sku == UserFactionSku);
				}
			}
			
			return result;  
		}
	
		/// <summary>
		/// Gives the participant at index i in war-definition order the reward sku the rules return
		/// for index i; if that reward definition is missing, that faction gets no entry. The
		/// dictionary is created only when at least one participant matches.
		/// </summary>
		private void CalculateRewards()
		{
			if(rewards != null)
			{
				rewards.Clear();
			}
			
			if(Sku != null)
			{
				List<Participant> participantsSortedByIdBaseOrder = GetParticipantInOrderDefinedByWar();
				if(participantsSortedByIdBaseOrder != null)
				{
					RulesManager 			 rulesManager = RulesManager.Instance;
					DefinitionsManager      defsManager = DefinitionsManager.Instance;
					DefinitionNode     warDefinition  = defsManager.GetDefinitionFromCategory("factionWars", Sku);
					if(warDefinition == null)
					{
						LogError("No faction war definition found for sku " + Sku);
					}
					else
					{
						int length = participantsSortedByIdBaseOrder.Count;
						for(int i = 0; i < length; i++)
						{
							if(rewards == null)
							{
								rewards = new Dictionary<string, List<RulesManager.FactionWarScoreRewardLevel>>();
							}
							string rewardSku = rulesManager.FactionWars_GetRewardSkuByIndex(warDefinition, i);
							
							DefinitionNode     reward  = defsManager.GetDefinitionFromCategory("factionWarRewards", rewardSku);
							if(reward == null)
							{
								LogError("No faction war reward definition found for sku " + Sku);
							}
							else
							{
								List< RulesManager.FactionWarScoreRewardLevel > levels = rulesManager.FactionWarRewards_GetScoreRewardLevels(reward);
								rewards.Add(participantsSortedByIdBaseOrder[i].Sku, levels);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Null when rewards were not computed or the faction has no entry.
		/// </summary>
		public List< RulesManager.FactionWarScoreRewardLevel > GetRewardsPerFactionSku(string _factionSku)
		{
			List< RulesManager.FactionWarScoreRewardLevel > result = null;
			if(rewards != null && rewards.ContainsKey(_factionSku))
			{
				result = rewards[_factionSku];
			}
			
			return result;
		}
		
		public List< RulesManager.FactionWarScoreRewardLevel > GetRewardsPerUserFaction()
		{
			
			List< RulesManager.FactionWarScoreRewardLevel > result = null;

			if(!string.IsNullOrEmpty(UserFactionSku))
			{
				result = GetRewardsPerFactionSku(UserFactionSku);
			}
			return result;
		}
		
		/// <summary>
		/// Walks the levels, assumed ascending, once per block of the top level's score, lowering
		/// the score by that amount each pass. With levels 100 (A), 250 (B), 500 (C) and a score of
		/// 1200 there are 3 passes: 1200 gives A,B,C, 700 gives A,B,C and 200 gives A. A score of
		/// 300 gives A,B; a score of 0 gives null.
		/// </summary>
		public List< string > GetRewardsPerScore(string _factionSku, long _score)
		{
			List< string > result = null;
			List< RulesManager.FactionWarScoreRewardLevel > rewards = GetRewardsPerFactionSku(_factionSku);
			if(rewards != null)
			{
				int length = rewards.Count;
				if(length > 0)
				{
					long maxScoreLevel = rewards[length -1].Score;
					int maxRewardsToGet = (int)(_score / maxScoreLevel);
					if(_score % maxScoreLevel > 0)
					{
						maxRewardsToGet += 1;
					}
					
					for(int i = 0; i < maxRewardsToGet; i++)
					{
						for(int j = 0; j < length; j++)
						{
							if(_score >= rewards[j].Score)
							{
								if(result == null)
								{
									result = new List< string >();
								}
								result.Add(rewards[j].RewardSku);
							}
						} 
						
						_score -= maxScoreLevel;
					}			
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// The rules' win factor while the user's faction leads, otherwise 1.
		/// </summary>
		public int GetRewardsMultiplierPerUserFaction()
		{
			int multiplier = 1;
			if(IsUserFactionInTheLead())
			{
				multiplier = RulesManager.Instance.FactionSettings_GetWinFactor();
			}
			
			return multiplier;
		}
		
		/// <summary>
		/// Sums over the cached ranking, so it also builds that cache when missing; order does not
		/// affect the total.
		/// </summary>
		public long GetAllFactionsScore()
		{
			long result = 0;
			
			List<Participant> participantsList = GetParticipantsSortedByAscendentScore();
			if(participantsList != null)
			{
				
				int length = participantsList.Count;
				for(int i = 0; i < length; i++)
				{
					result += participantsList[i].Score;
				}
			}

			return result;
		}
		
		public long GetAllFactionsMembers()
		{
			long result = 0;
			
			List<Participant> participantsList = GetParticipantsSortedByAscendentScore();
			if(participantsList != null)
			{
				int length = participantsList.Count;
				for(int i = 0; i < length; i++)
				{
					result += participantsList[i].Members;
				}
			}
			return result;
		}

		/// <summary>
		/// The largest member count among participants, used by UserWar_NotifyPvPResult to scale
		/// faction points for smaller factions.
		/// </summary>
		public long GetMaxMembersPerFaction()
		{
			long result = 0;
			
			List<Participant> participantsList = GetParticipantsSortedByAscendentScore();
			if(participantsList != null)
			{
				int length = participantsList.Count;
				for(int i = 0; i < length; i++)
				{
					if(participantsList[i].Members > result)
					{
						result = participantsList[i].Members;
					}
				}
			}
			return result;
		}

	}
	
	/// <summary>
	/// Every message gets the DEBUG_TAG prefix so these logs can be filtered together.
	/// </summary>
	static public void Log(string _msg)
	{
		Debug.Log(DEBUG_TAG + _msg);
	}
	
	static public void LogError(string _msg)
	{
		Debug.LogError(DEBUG_TAG + _msg);
	}
	
	static public void LogWarning(string _msg)
	{
		Debug.LogWarning(DEBUG_TAG + _msg);
	}
	
	private const string DEBUG_TAG = "[Factions] ";

	
	// participants data for the war
	private War userWar;
	/// <summary>
	/// The war offered for joining, kept apart from the user's own war; after a join the user war
	/// is loaded from the join response.
	/// </summary>
	private War nextAvailableWar;
	/// <summary>
	/// Cumulative profile score per faction sku; null until Profile_LoadData runs.
	/// </summary>
	private Dictionary<string, long> profileScores;
	
	public FactionsManager()
	{
		
	}
	
	public void Init()
	{
		UserWar_Init();
	}
	
	public void Destroy()
	{
		UserWar_Destroy();
		NextAvailableWar_Destroy();
		Profile_Destroy();
	}
	
	/// <summary>
	/// Does nothing until config is ready, factions are enabled and the user is logged in.
	/// </summary>
	public void Update()
	{
		if(InstanceManager.Config.IsReadyForAccess() &&
			InstanceManager.Config.IsFactionsEnabled() &&
		   InstanceManager.RequestNetwork.IsLogged())
		{
			if(!UserWar_IsReady)
			{
				if(!UserWar_IsWaitingForRequest)
				{
					UserWar_Request();
				}
			}
			else if (UserWar_LastState == War.EState.Running && UserWar_IsExpired) // user war is expired
			{
				UserWar_Request();
			}
			else if(userWar != null)
			{
				// Records the state so the next call can tell when Running changes to Expired.
				UserWar_LastState = userWar.GetEState();
			}
		}
	}
	                     
	
	private void UserWar_Init()
	{
		UserWar_Reset();
	}
			
	/// <summary>
	/// Clears the flags and the war's data but keeps the War object, so its dictionaries are reused
	/// on the next load.
	/// </summary>
	private void UserWar_Reset()
	{
		UserWar_IsWaitingForRequest = false;
		UserWar_IsReady = false;
		UserWar_LastState = FactionsManager.War.EState.None;
		UserWar_LatestDataAt = 0;		
		if(userWar != null)
		{
			userWar.Reset();
		}
		
	}
	
	/// <summary>
	/// Unlike UserWar_Reset this drops the War object.
	/// </summary>
	private void UserWar_Destroy()
	{
		if(userWar != null)
		{
			userWar.Destroy();
			userWar = null;
		}
		UserWar_Reset();
	}
	
	/// <summary>
	/// Does nothing while a request is pending; otherwise clears the ready flag, which makes the
	/// Running and Expired checks false until the response.
	/// </summary>
	public void UserWar_Request()
	{
		if (!UserWar_IsWaitingForRequest)
		{
			Log("UserWar_Request");
			UserWar_IsWaitingForRequest = true;
			UserWar_IsReady = false;
			
			InstanceManager.RequestNetwork.Factions_RequestUserWar();
		}
	}
	
	/// <summary>
	/// A null response leaves the war reset, so UserWar_IsNone is true, and still marks the data
	/// ready. LastState goes back to None so the Running to Expired change has to be seen again for
	/// the new data.
	/// </summary>
	public void UserWar_OnRequestResponse(JSONNode _data)
	{
		string debugMsg = "UserWar_OnRequestResponse data = ";
		if(_data != null)
		{
			debugMsg += _data.ToString();
		}
		Log(debugMsg);
		
		if(userWar != null)
		{
			UserWar_LastState = FactionsManager.War.EState.None;
			userWar.Reset();
		}
		
		if(_data != null)            
		{
			if(userWar == null)
			{
				userWar = new FactionsManager.War();
			}
		
			userWar.LoadData(_data);	
		}		
		
		UserWar_IsReady = true;
		UserWar_IsWaitingForRequest = false;
		UserWar_LatestDataAt = InstanceManager.RequestNetwork.GetServerTime();
	}
	
	public War UserWar_GetWar()
	{
		return userWar;
	}
	
	/// <summary>
	/// Only after expiry: sends the war id, personal score, the reward skus joined by commas and
	/// the multiplier to the network, records metrics, then resets user-war state so the next
	/// Update requests the war again.
	/// </summary>
	public void UserWar_NotifyAllRewardsCollected()
	{
		if(UserWar_IsExpired)
		{
			bool isUserFactionInTheLead = userWar.IsUserFactionInTheLead();
			int totalRewardsCount = 0;
			string userFactionSku = userWar.UserFactionSku;
			long userFactionWarScore = 0;
			long userPersonalScore = userWar.UserScore;
			int multiplier = userWar.GetRewardsMultiplierPerUserFaction();
			List< string > rewardsSkus = userWar.GetRewardsPerScore(userWar.UserFactionSku, userPersonalScore);
			string debugStringRewards = string.Empty;
			if(rewardsSkus != null)
			{
				totalRewardsCount = rewardsSkus.Count;
				int length = rewardsSkus.Count;
				for(int i = 0; i < length; i++)
				{
					if(i > 0)
					{
						debugStringRewards += ",";
					}
					debugStringRewards += rewardsSkus[i];
				}
			}
			
			
			// The all-factions total is only used in this log line.
			Log("UserWar_CollectReward userScore = " + userPersonalScore
				+ " total factions score = " + userWar.GetAllFactionsScore()
				+ " rewards = " + debugStringRewards);
			
			InstanceManager.RequestNetwork.Factions_CollectRewardWar(userWar.Id, userPersonalScore, debugStringRewards, multiplier);
			
			if(userWar.Participants != null && userWar.Participants.ContainsKey(userFactionSku))
			{
				userFactionWarScore = userWar.Participants[userFactionSku].Score;
			}
			
			// The personal score is cast to int for the metrics call.
			InstanceManager.MetricsManager.FactionClaimRewards(isUserFactionInTheLead, userFactionSku, userFactionWarScore, (int)userPersonalScore, totalRewardsCount);
			
			UserWar_Reset();
			
		}
		else
		{
			LogError("No rewards can be given until the war is expired");
		}
	}
	
	/// <summary>
	/// _id indexes the same list GetRewardsPerScore returns for the user's score, so with the 1200
	/// example an id of 6 picks A from the third pass; the multiplier is applied to that single
	/// item.
	/// </summary>
	public void UserWar_CollectRewardById(int _id, bool _updateCurrencies)
	{
		if(UserWar_IsExpired)
		{
			Transaction t = Transaction.GetTransactionTemp();
			List< string > rewardsSkus = userWar.GetRewardsPerScore(userWar.UserFactionSku, userWar.UserScore);
			if(rewardsSkus != null && _id < rewardsSkus.Count)
			{
				int multiplier = userWar.GetRewardsMultiplierPerUserFaction();
				t.JoinRaw(Transaction.GetItemRawTransaction(rewardsSkus[_id], multiplier), false);
				t.Perform(_updateCurrencies);
			}
			else
			{
				LogError("Reward with id " + _id + " can't be given");
			}
		}
		else
		{
			LogError("No rewards can be given until the war is expired");
		}
	}

	/// <summary>
	/// Only while the war is running. A win adds the rules' score per battle to the user's score
	/// (capped by its setter) and adds to the faction score that amount times max members over own
	/// members, rounded up: 10 per battle with 300 max and 180 own members gives 16.67, so 17. A
	/// faction with 0 members gets no faction points. A defeat only reports metrics.
	/// </summary>
	public void UserWar_NotifyPvPResult(bool _victory)
	{
		if(userWar != null && UserWar_IsRunning)
		{
			int receivedScoreForFaction = 0;
			int receivedScoreForUser = 0;

			long newFactionPoints = 0;
			string userFactionSku = userWar.UserFactionSku;			
			if(userWar.Participants != null && userWar.Participants.ContainsKey(userFactionSku))
			{
				newFactionPoints = userWar.Participants[userFactionSku].Score;
				
				if(_victory)
				{
					int scorePerBattle = RulesManager.Instance.FactionSettings_GetScorePerBattle();
					receivedScoreForUser = scorePerBattle;
					userWar.UserScore += receivedScoreForUser;
					
					float scorePerBattleFloat = scorePerBattle;
					long factionMembers = userWar.Participants[userFactionSku].Members;
					if(factionMembers > 0)
					{
						scorePerBattleFloat *= ((float)userWar.GetMaxMembersPerFaction() / (float)factionMembers);
						receivedScoreForFaction = Mathf.CeilToInt(scorePerBattleFloat);
					}
					
					userWar.Participants[userFactionSku].Score += receivedScoreForFaction;
					newFactionPoints = userWar.Participants[userFactionSku].Score;
					
					// The faction score changed in place, so the cached ranking is re-sorted
					// before the leader is read again.
					userWar.UpdateParticipantsSortedByAscendentScore();
					
					// The profile gets the unscaled score per battle, not the scaled faction
					// amount.
					Profile_AddScore(userFactionSku, scorePerBattle);
				}
				
				
				
				InstanceManager.MetricsManager.FactionBattleFinised(_victory, receivedScoreForFaction, userWar.UserFactionSku, newFactionPoints, (int)userWar.UserScore);
			}
			else
			{
				LogError("User faction " + userFactionSku + " doesn't belong to any faction participating in the war");
			}
			
			
		}
	}
	
	/// <summary>
	/// Only a running war can be stale; it is when the time since the last response is more than
	/// the configured cache time.
	/// </summary>
	public bool UserWar_IsCacheObsolete()
	{
		bool result = false;
		
		if(UserWar_IsRunning)
		{
			double currentServerTime = InstanceManager.RequestNetwork.GetServerTime();
			double difference = currentServerTime - UserWar_LatestDataAt;
			result = difference > InstanceManager.Config.GetFactionsWarsCacheTime();
		}
		return result;
	}
	
	// ---------------------------------------------
	
	public bool NextAvailableWar_IsWaitingForRequest { get; set; }
	/// <summary>
	/// Set true by NextAvailableWar_OnRequestResponse even when no war came back or the war had
	/// already expired.
	/// </summary>
	public bool NextAvailableWar_IsReady { get; set; }
	public bool NextAvailableWar_IsJoiningWar { get; set; }
	/// <summary>
	/// Unlike the user-war checks this does not look at the ready flag.
	/// </summary>
	public bool NextAvailableWar_IsRunning { get { return nextAvailableWar != null && nextAvailableWar.GetEState() == FactionsManager.War.EState.Running; } }                           
	
	/// <summary>
	/// Also clears the joining flag, so a new join request can be sent afterwards.
	/// </summary>
	public void NextAvailableWar_Reset()
	{
		if(nextAvailableWar != null)
		{
			nextAvailableWar.Reset();
		}
		NextAvailableWar_IsWaitingForRequest = false;
		NextAvailableWar_IsReady = false;		
		NextAvailableWar_ResetJoin();
	}
	
	private void NextAvailableWar_Destroy()
	{
		NextAvailableWar_Reset();
		if(nextAvailableWar != null)
		{
			nextAvailableWar.Destroy();
			nextAvailableWar = null;
		}
	}
	
	/// <summary>
	/// Same guard as UserWar_Request: one pending request at a time, ready cleared until the
	/// response.
	/// </summary>
	public void NextAvailableWar_Request()
	{
		if (!NextAvailableWar_IsWaitingForRequest)
		{
			Log("NextAvailableWar_Request");
			NextAvailableWar_IsWaitingForRequest = true;
			NextAvailableWar_IsReady = false;
			
			InstanceManager.RequestNetwork.Factions_RequestCurrentWar();
		}
	}
	
	/// <summary>
	/// An expired war is reset after loading, so NextAvailableWar_IsRunning reads false while the
	/// ready flag is still set.
	/// </summary>
	public void NextAvailableWar_OnRequestResponse(JSONNode _data)
	{
		string debugMsg = "NextAvailableWar_OnRequestResponse data = ";
		if(_data != null)
		{
			debugMsg += _data.ToString();
		}
		
		
		
		if(nextAvailableWar != null)
		{
			nextAvailableWar.Reset();
		}
		
		if(_data != null)
		{
			if(nextAvailableWar == null)
			{
				nextAvailableWar = new FactionsManager.War();
			}
			
			nextAvailableWar.LoadData(_data);
			

			
			debugMsg += " time left = " + nextAvailableWar.TimeLeft;
			
			if(nextAvailableWar.TimeLeft <= 0)
			{
				LogWarning("Next available war expired. Time left: " + nextAvailableWar.TimeLeft);
				nextAvailableWar.Reset();
			}
		}
		
		NextAvailableWar_IsReady = true;
		NextAvailableWar_IsWaitingForRequest = false;		
		
		Log(debugMsg);                                    
	}
	
	public War NextAvailableWar_GetWar()
	{
		return nextAvailableWar;
	}
	
	/// <summary>
	/// Joining needs more time left than the rules' limit: 7200 remaining against a limit of 3600
	/// is allowed, 3000 is not.
	/// </summary>
	public bool NextAvailableWar_JoinWarIsAllowed()
	{
		bool joinIsAllowed = false;
		if(nextAvailableWar != null)
		{
			if(nextAvailableWar.TimeOverAt - InstanceManager.RequestNetwork.GetServerTime() > RulesManager.Instance.FactionSettings_GetTimeLeftToJoinWar())
			{
				joinIsAllowed = true;
			}
			
		}

		return joinIsAllowed;
	}
	
	/// <summary>
	/// Sends at most one join at a time; the flag is only cleared through NextAvailableWar_Reset,
	/// which the join response calls.
	/// </summary>
	public void NextAvailableWar_RequestJoinWar(string _factionSku)
	{
		Log("RequestJoinWar " + _factionSku);
		if(!NextAvailableWar_IsJoiningWar && nextAvailableWar != null)
		{
			NextAvailableWar_IsJoiningWar = true;
			InstanceManager.RequestNetwork.Factions_JoinCurrentWar(nextAvailableWar.Id, _factionSku);
		}
	}
	
	/// <summary>
	/// The join response is loaded as the user's war; then the offered war is reset, which also
	/// clears the joining flag.
	/// </summary>
	public void NextAvailableWar_OnRequestJoinWarResponse(JSONNode _data)
	{
		UserWar_OnRequestResponse(_data);
		
		if(userWar != null && !UserWar_IsNone)
		{
			// Hours left rounded up for metrics: a TimeLeft of 5400 gives 1.5, sent as 2.
			float timeLeftInHours = (float)(userWar.TimeLeft / 3600);
			int hoursLeft = Mathf.CeilToInt(timeLeftInHours);
			if(hoursLeft < 0)
			{
				LogWarning("TimeLeft negative: " + hoursLeft);
				hoursLeft = 0;
			}
			
			InstanceManager.MetricsManager.FactionPlayerJoin(hoursLeft, userWar.UserFactionSku);
		}
		
		NextAvailableWar_Reset();
	}
	
	private void NextAvailableWar_ResetJoin()
	{
		NextAvailableWar_IsJoiningWar = false;
	}
	
	// -----------------------------------------
	
	private void Profile_Destroy()
	{
		Profile_Clear();
		profileScores = null;
	}
	
	private void Profile_Clear()
	{
		if(profileScores != null)
		{
			profileScores.Clear();
		}
	}
	
	/// <summary>
	/// Replaces all scores with the array's sku/score pairs, keeping the first of any duplicate
	/// sku, then adds 0 for each faction definition not in the data, so every defined faction has
	/// an entry afterwards.
	/// </summary>
	public void Profile_LoadData(JSONNode _data)
	{
		Profile_Clear();
		if(profileScores == null)
		{
			profileScores = new Dictionary<string, long>();
		}
		
		if(_data != null)
		{
			JSONArray data = _data.AsArray;
			if(data != null)
			{
				int length = data.Count;
				for(int i = 0; i < length; i++)
				{
					string sku     = (string)data[i]["sku"];
					long   score   = data[i]["score"].AsLong;
					if(profileScores.ContainsKey(sku))
					{
						LogError("Sku " + sku + " already stored");
					}
					else
					{
						profileScores.Add(sku, score);
					}
				}
			}
		}
		
		Dictionary<string, DefinitionNode> factions = DefinitionsManager.Instance.GetDefinitions("factions");
		if(factions != null)
		{
			foreach(KeyValuePair<string, DefinitionNode> kvp in factions)
			{
				if(!profileScores.ContainsKey(kvp.Key))
				{
					profileScores.Add(kvp.Key, 0);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns 0 and logs an error for a sku that was never loaded.
	/// </summary>
	public long Profile_GetFactionScore(string _factionSku)
	{
		long result = 0;
		if(profileScores != null && profileScores.ContainsKey(_factionSku))
		{
			result = profileScores[_factionSku];
		}
		else
		{
			LogError("Profile doesn't contain faction sku " + _factionSku);
		}
		
		return result;
	}
	
	/// <summary>
	/// Turns the stored score into a rank level through the rules; an unknown sku is ranked from a
	/// score of 0.
	/// </summary>
	public int Profile_GetFactionRankLevel(string _factionSku)
	{
		long score = Profile_GetFactionScore(_factionSku);
		
		return RulesManager.Instance.FactionRanks_GetRankLevel(score);
	}
	
	/// <summary>
	/// Only adds to skus already loaded, and logs when the rank level before and after the addition
	/// differ.
	/// </summary>
	public void Profile_AddScore(string _factionSku, long _score)
	{
		if(profileScores != null && profileScores.ContainsKey(_factionSku))
		{
			int prevRankLevel = Profile_GetFactionRankLevel(_factionSku);
			profileScores[_factionSku] += _score;
			
			int newRankLevel = Profile_GetFactionRankLevel(_factionSku);
			
			if(prevRankLevel != newRankLevel)
			{
				Log("New rank level " + newRankLevel + " for faction " + _factionSku);
			}
			
			Log("new score = " + Profile_GetFactionScore(_factionSku));                             
		}
		else
		{
			LogError("Profile doesn't contain faction sku " + _factionSku);
		}
	}
}
