/*
 * Runs the junkyard plunder flow. Init loads one cursor per sequence context, and BuyJunkyard
 * charges for a plunder. When payment succeeds, one reward is drawn for each of the three options
 * (free, sc, pc) from the sequence of that option's context. A sequence is a comma-separated list
 * of sequence element skus, and the cursor in sequenceCounter advances after each draw that flags
 * no error; when it wraps to zero, a random new sequence of that context is picked. Only options
 * up to plunderChoosen are granted, but every successful draw is written into the JSON payload
 * sent with the purchase request.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;


/// <summary>
/// Plunder(Junkyard) Mechanic. This manager takes care of the rules and calculations for plunders and its rewards
/// </summary>
public class PlunderManager {

	/// STRUCTS
	//-----------------------------------------------------
	/// <summary>
	/// Data for the reward obtained after shaking a plunder
	/// </summary>
	public struct RewardData {
		/// <summary>
		/// Item sku. Used by room_sku as a sku for the itemRoom but also for the item the player receive for free
		/// </summary>
		public string itemRoomSku;											
		
		/// <summary>
		/// Type: room, room_sku, sc, pc, r1, r2, r3
		/// </summary>
		public string type;
		
		/// <summary>
		/// Amount of the reward: Only used by currencies (sc, pc, r1, r2, r3)
		/// </summary>
		public int amount;

		/// <summary>
		/// Reward Sku: Used to identify the type of reward. Only valid for type room (for SC and PC the sku differs for Junkyards)
		/// </summary>
		public string sku;

		/// <summary>
		/// If flagged, contains an error reward rewardData
		/// </summary>
		public bool error;
		/// <summary>
		/// Text of the failure, which GetRandonReward logs and GetRewards shows in a popup when
		/// error is set.
		/// </summary>
		public string errorMsg;
		/// <summary>
		/// Set only when this draw wrapped the cursor back to the start and a new sequence was
		/// picked for the context; GetJSONInfo writes it to the payload when not null.
		/// </summary>
		public string nextSequenceSku;
		/// <summary>
		/// True when the option was granted, in which case GetRewards also performs the reward
		/// transaction locally.
		/// </summary>
		public bool given;

		/// <summary>
		/// Leaves every field empty apart from the error pair, so a reward whose element type
		/// matches no case keeps a null type and later yields no reward transaction.
		/// </summary>
		public RewardData(bool theError = false, string theErrorMsg = null) {
			itemRoomSku = null;
			type = null;
			amount = 0;
			sku = null;
			
			error = theError;
			errorMsg = theErrorMsg;
			nextSequenceSku = null;
			given = false;
		}
		
		/// <summary>
		/// RewardData is a struct, so this changes only the variable it is called on;
		/// GetRandonReward calls it on its local result before returning it.
		/// </summary>
		public void SetErrorMsg(string theErrorMsg) {
			error = true; errorMsg = theErrorMsg;
		}
	}
	
	
	/// CONSTANTS
	//-----------------------------------------------------
	public const int PLUNDER_OPTIONS_COUNT = 3;
	
	
	/// <summary>
	/// Definition keys for the junkyard price; BuyJunkyard checks the soft currency key before the
	/// premium one.
	/// </summary>
	private const string KEY_SELLING_PRICE_SC = "priceSC";
	private const string KEY_PRICE_PC = "pricePC";
	
	
	/// DELEGATES
	//-----------------------------------------------------
	public delegate void OnSuccesDelegate();
	
	
	/// ATTRIBUTES
	//-----------------------------------------------------
	private bool initialised = false;

	/// <summary>
	/// Sku from the last BuyJunkyard call, kept so the transaction callback can name the junkyard
	/// in the network request and the mission notification.
	/// </summary>
	private string junkyardSku;

	// debug variables
	private int debugCurrentIndex = 0;
	/// <summary>
	/// Written by GetRandonReward for the draw just made and read straight after by GetRewards to
	/// build the debug info, so the two calls must stay paired.
	/// </summary>
	private string debugCurrentSequence = null;
	private string debugCurrentSequenceSku = null;
	private string debugCurrentSequenceElementSku = null;

	/// <summary>
	/// Also decides which draws are granted (index 0 always, 1 when this is above 0, 2 when above
	/// 1) and indexes plunderTypes for the purchased field.
	/// </summary>
	public int plunderChoosen = 0;						// chosen index for plunders. 0 for free, 1 for sc, 2 for pc
	/// <summary>
	/// Cursor state per sequence context, filled by Init and advanced by GetRandonReward.
	/// </summary>
	private Dictionary<string, SequenceData> sequenceCounter;

	/// <summary>
	/// One slot per option, indexed like plunderTypes; overwritten on each successful purchase and
	/// emptied by ResetPlundersUsed.
	/// </summary>
	public RewardData[] rewardData;
	private Transaction currentTransaction;
	public OnSuccesDelegate OnSuccess;
    /// <summary>
    /// Cleared by ResetPlundersUsed and when a purchase transaction reports failure.
    /// </summary>
    public bool plunderInUse = false;

	/// METHODS
	//-----------------------------------------------------
	/// <summary>
	/// Constructor: Resets the rewards for the three types of plunders: free, sc, pc
	/// </summary>
	public PlunderManager() {
		this.ResetPlundersUsed();
	}
	
	/// <summary>
	/// Resets the rewards for the three types of plunders: free, sc, pc
	/// </summary>
	public void ResetPlundersUsed() {
		// The array is allocated once and reused; each slot is then overwritten with an empty
		// reward.
		if (rewardData == null) {
			rewardData = new RewardData[PLUNDER_OPTIONS_COUNT];
		}
		for (int i = 0; i < PLUNDER_OPTIONS_COUNT; i++) {
			rewardData[i] = new RewardData();
		}
        plunderInUse = false;
	}
	
	/// <summary>
	/// Builds one fallback cursor entry for Init from the definition's context and sequence sku,
	/// with the cursor at 0; returns null for a null definition.
	/// </summary>
	private string GetJunkyardCursorStr(DefinitionNode _def) {
		string tCursorStr = null;
		if (_def !=  null) {
			string tContext = _def.Get("context");
			string tSeqSku = RulesManager.Instance.GetSku(_def);
			tCursorStr = "{context: "+tContext+", seqSku: "+tSeqSku+", cursor: 0}";
		}
		return tCursorStr;
	}
	

	/// <summary>
	/// Init the Junkyard mechanic providing the player's cursors to continue the junkyard sequence. It takes the sku of the current sequence and the cursor over it. 
	/// </summary>
	/// <param name="json">Json Cursors data containing a list like</param>
	public void Init(JSONNode json) {
		// Without cursor data, builds a fallback array with one entry per distinct context in the
		// sequences definitions, using the first definition met for each context, all at cursor 0.
		if (json == null) {
			string tEmergencyBackupJsonStr = "[";
			List<string> context4Sequence =  new List<string>();
			Dictionary<string, DefinitionNode>  junkCatDefs = DefinitionsManager.Instance.GetDefinitions("sequences");
			int added = 0;
			foreach (KeyValuePair<string,DefinitionNode> junkDef in junkCatDefs) {
				string debugContext = junkDef.Value.Get ("context");
				if (!context4Sequence.Contains (debugContext)) {
					// The separator goes before every entry after the first so the array text
					// stays well formed.
					if (added > 0) {
						tEmergencyBackupJsonStr += ","; 
					}
					tEmergencyBackupJsonStr += GetJunkyardCursorStr(junkDef.Value);
					++added;
					context4Sequence.Add (debugContext);
				}
			}
			tEmergencyBackupJsonStr +=  "]";
			json = JSON.Parse(tEmergencyBackupJsonStr);
			Debug.LogWarning("Junkyard sequences couldn't be load correctly. Taking default values");
		}
		// Replaces any earlier state, so calling Init again restarts from the given cursors.
		sequenceCounter = new Dictionary<string, SequenceData>();
		for (int i = 0; i < json.Count; i++) {
			JSONNode entry = json[i];
			SequenceData sd;
			sd = new SequenceData();			
			sd.sku = (string)entry["seqSku"];
			// Entries without a seqSku are skipped, leaving their context without a cursor.
			if (sd.sku != null) {
				DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("sequences", sd.sku);
				string seqString = def.Get("sequence");
				string[] seqStringArray = seqString.Split(',');
				sd.maxIndex = seqStringArray.Length;
				// The stored cursor is wrapped into range: for sequence a,b,c with cursor 7,
				// maxIndex is 3 and index is 7 % 3 = 1. A later entry with the same context
				// overwrites an earlier one.
				sd.index = int.Parse((string)entry["cursor"]) % seqStringArray.Length;
				sequenceCounter[(string)entry["context"]] = sd;
			}
		}
        initialised = true;
	}

	/// <summary>
	/// Returns an item sku to be used as a plunder provided conditions check, such as: given a pair of checks, whether it is (sc || pc || free). -Free is given when (!_checkSC && !_checkPC)
	/// </summary>
	private string GetItemPlunderSku(bool _checkSC, bool _checkPC) {
		// Returns the sku of the first junkyard definition whose requirements the user meets and
		// whose kind matches. The SC check wins over the PC check when both are set, free means
		// neither SC nor PC, and null comes back when nothing matches.
		string itemPlunderFreeSku = null;
		RulesManager tRules = RulesManager.Instance;
		List<DefinitionNode> junkyardDefinitions = tRules.GetJunkyardDefinitions();
		if (junkyardDefinitions != null) {
			int prodDefsCount = junkyardDefinitions.Count;
			DefinitionNode junkyardDef;
			string junkyardSku;
			// The loop ends on the first match because the result is then no longer null.
			for (int i = 0; i < prodDefsCount && itemPlunderFreeSku == null; i++) {
				junkyardDef = junkyardDefinitions[i];
				junkyardSku = tRules.GetSku(junkyardDef);
				if (InstanceManager.MyUserData.MeetsRequirement("items", junkyardSku)) {
					bool isCheckOk = false;
					bool definitionIsSC = tRules.IsJunkyardSC(junkyardDef);
					bool definitionIsPC = tRules.IsJunkyardPC(junkyardDef);
					if (_checkSC) {
						isCheckOk = definitionIsSC;
					} else if (_checkPC) {
						isCheckOk = definitionIsPC;
					} else {
						isCheckOk = (!definitionIsSC) && (!definitionIsPC);
					}
					if (isCheckOk) {
						itemPlunderFreeSku = junkyardSku;
					}
				}
			}
		}
		return itemPlunderFreeSku;
	}
	
	/// <summary>
	/// Gets the an item sku to be used as for free plunder.
	/// </summary>
	/// <returns>The item plunder free sku.</returns>
	public string GetItemPlunderFreeSku() {
		return GetItemPlunderSku(false, false);
	}
	
	/// <summary>
	/// Gets the an item sku to be used as for sc plunder.
	/// </summary>
	/// <returns>The item plunder sc sku.</returns>
	public string GetItemPlunderSCSku() {
		return GetItemPlunderSku(true, false);
	}
	
	/// <summary>
	/// Gets the an item sku to be used as for pc plunder.
	/// </summary>
	/// <returns>The item plunder pc sku.</returns>
	public string GetItemPlunderPCSku() {
		return GetItemPlunderSku(false, true);
	}
	
	/// <summary>
	/// An item can feed the junkyard only when its type is room and its junkyard flag is true; with
	/// checkRequirements the user must also meet its item requirements.
	/// </summary>
	private bool CanItemDefBeUsedInJunkyard(DefinitionNode node, bool checkRequirements) {
		bool isValid = (node != null) && 
						(node.Get("type") == "room") && 
						node.GetAsBool("junkyard", false);
		if (isValid && checkRequirements) {
			isValid = InstanceManager.MyUserData.MeetsRequirement("items", RulesManager.Instance.GetSku(node));
		}
		return isValid;
	}
	
	/// <summary>
	/// Collects usable room items whose group lies in min..max inclusive, then keeps those whose
	/// room definition, found through the item's useAction, has the given rarity. The array may be
	/// empty.
	/// </summary>
	private DefinitionNode[] GetAvailableRooms(string rarity, int min, int max, bool checkRequirement) {
		Dictionary<string, DefinitionNode> invDefs = DefinitionsManager.Instance.GetDefinitions("items");
		// Create a list of possibles to filter rarities
		List<DefinitionNode> possibles = new List<DefinitionNode>();
		foreach (DefinitionNode node in invDefs.Values) {
			if (CanItemDefBeUsedInJunkyard(node, checkRequirement)) {
				int groupAsInt = node.GetAsInt("group", 0);
				if (groupAsInt >= min && groupAsInt <= max) {
					possibles.Add(node);
				}
			}
		}
		// Define the remaining ones
		List<DefinitionNode> realReward = new List<DefinitionNode>();
		foreach (DefinitionNode item in possibles) {
			DefinitionNode invItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", item.Get("useAction"));
			if (invItemDef.Get("rarity") == rarity) {
				realReward.Add(item);
			}
		}
		return realReward.ToArray();
	}
	
	/// <summary>
	/// Draws the reward at the current cursor of the context. The dictionary indexer throws
	/// KeyNotFoundException when Init left no cursor for that context.
	/// </summary>
	private RewardData GetRandonReward(string context) {
		SequenceData sd = sequenceCounter[context];
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("sequences", sd.sku);
		
		string seqStr = def.Get("sequence");
		string commaStr = ",";
		string[] seqStrArray = seqStr.Split(commaStr[0]);
		int i = sd.index;
		string sequenceElementSku = seqStrArray[i];
		// Recorded for the debug info that GetRewards builds right after this call.
		debugCurrentIndex = i;
		debugCurrentSequence = seqStr;
		debugCurrentSequenceSku = sd.sku;
		debugCurrentSequenceElementSku = sequenceElementSku;
		// Get from start list
		def = DefinitionsManager.Instance.GetDefinitionFromCategory("sequenceElement", sequenceElementSku);
		string eType = def.Get("elementType");
		int minInter = 0;
		int maxInter = 0;
		RewardData ret = new RewardData();
		switch(eType) {
			case "room":
				minInter = def.GetAsInt("minRoomGroup", 0);
				maxInter = def.GetAsInt("maxRoomGroup", 0);
				string rarity = def.Get("rarity");
				bool checkRequirement = def.GetAsBool("checkRequirement", false);
				DefinitionNode[] posibles = GetAvailableRooms(rarity, minInter, maxInter, checkRequirement);
				int tLength = posibles.Length;
				if (tLength > 0) {
					// The integer Random.Range excludes its upper bound, so any index from 0 to
					// tLength - 1 can be picked.
					int rnd = UnityEngine.Random.Range(0, tLength);
					ret.itemRoomSku = posibles[rnd].Get("sku");
					ret.type = eType;
					ret.sku = posibles[rnd].Get("useAction");
					ret.amount = 0;
				} else {
					// On error the cursor is not advanced, so the next draw for this context
					// retries the same element.
					ret.SetErrorMsg("CONTENT ERROR: No room found in groups "+minInter+" - "+maxInter+" and rarity = "+rarity+" for sequence element "+sd.sku);
					Debug.LogError(ret.errorMsg);
				}
				break;
			case "room_sku":
				string itemSku = def.Get("itemSku");
				DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
				// Requirements are not checked here, unlike the room case, where the element's
				// checkRequirement flag decides.
				if(CanItemDefBeUsedInJunkyard(item, false)) {
					ret.itemRoomSku = itemSku;
					ret.type = eType;
					ret.sku = item.Get("useAction");
					ret.amount = 0;
				} else {
					ret.SetErrorMsg("No item defined with sku "+itemSku);
					Debug.LogError(ret.errorMsg);
				}
				break;
			case "sc":
				minInter = def.GetAsInt("minSC", 0);
				maxInter = def.GetAsInt("maxSC", 0);
				ret.type = eType;
				// The integer Random.Range returns min when both bounds are equal and otherwise a
				// value from min up to max - 1; the result then goes through
				// MyUtils.RoundToFiveOrTen with the same bounds.
				int roundFactor = UnityEngine.Random.Range(minInter, maxInter);
				roundFactor = MyUtils.RoundToFiveOrTen(roundFactor, minInter, maxInter);
				ret.amount = roundFactor;
				ret.sku = null;
				break;
			case "pc":
				minInter = def.GetAsInt("minPC", 0);
				maxInter = def.GetAsInt("maxPC", 0);
				ret.type = eType;
				// Same draw as the sc case without rounding; the r1, r2 and r3 cases below follow
				// this pattern with their own keys.
				ret.amount = UnityEngine.Random.Range(minInter, maxInter);
				ret.sku = null;
				break;
			case "r1":
				minInter = def.GetAsInt("minR1", 0);
				maxInter = def.GetAsInt("maxR1", 0);
				ret.type = eType;
				ret.amount = UnityEngine.Random.Range(minInter, maxInter);
				ret.sku = null;
				break;
			case "r2":
				minInter = def.GetAsInt("minR2", 0);
				maxInter = def.GetAsInt("maxR2", 0);
				ret.type = eType;
				ret.amount = UnityEngine.Random.Range(minInter, maxInter);
				ret.sku = null;
				break;
			case "r3":
				minInter = def.GetAsInt("minR3", 0);
				maxInter = def.GetAsInt("maxR3", 0);
				ret.type = eType;
				ret.amount = UnityEngine.Random.Range(minInter, maxInter);
				ret.sku = null;
				break;
		}
		// Advances the cursor only when no error was flagged: with maxIndex 3 and index 2, the
		// next index is 3 % 3 = 0, which triggers the choice of a new sequence.
		if (!ret.error) {
			i++;
			sd.index = i % sd.maxIndex;
			if (sd.index == 0) {
				// A random sequence of the same context replaces the current one and its length
				// becomes maxIndex; if the context has no sequences, the old one restarts from
				// index 0.
				List<string> seqSkus = RulesManager.Instance.GetSequenceSkusOfContext(context, false);
				if(seqSkus != null && seqSkus.Count > 0) {
					int tRndIndx = UnityEngine.Random.Range(0,seqSkus.Count);
					sd.sku = seqSkus[tRndIndx];
					def = DefinitionsManager.Instance.GetDefinitionFromCategory("sequences", sd.sku);
					seqStr = def.Get("sequence");
					seqStrArray = seqStr.Split(commaStr[0]);
					sd.maxIndex = seqStrArray.Length;
					ret.nextSequenceSku = sd.sku;
				}
			}
			// SequenceData is a struct, so sd is a copy; without this write-back the advanced
			// cursor would be lost.
			sequenceCounter[context] = sd;
		}
		return ret;
	}
	

	/// <summary>
	/// Buy a Junkyard using a itemSku to pay the plunder or soft/premium currencies. In this method also the rewards are calculated just when the transaction success
	/// </summary>
	/// <param name="junkyard_sku">sku of the item to pay the Junkyard</param>
	/// <param name="payWithItemSku">itemSku which will be subtracted to pay the plunder</param>
	public void BuyJunkyard(string junkyard_sku, string payWithItemSku = null) {
		// Does nothing until Init has run.
		if (!this.initialised) {
			return;
		}
		junkyardSku = junkyard_sku;
		string errMsg = string.Empty;
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", junkyard_sku);
		if (def != null) {
			int price = 0;
			bool pass = true;
			MetricsManager.ESpentCurrency etype = MetricsManager.ESpentCurrency.other;
			// Payment order: one unit of the given item, then the soft currency price, then the
			// premium one, else a zero soft currency transaction. Only the two currency cases
			// check the balance; the others keep pass true.
			if (!string.IsNullOrEmpty(payWithItemSku)) {
				currentTransaction = Transaction.GetItemTransaction(payWithItemSku, -1);
			} else if (def.Has(KEY_SELLING_PRICE_SC)) {
				price = def.GetAsInt(KEY_SELLING_PRICE_SC, 0);
				currentTransaction = Transaction.GetSoftCurrencyTransaction(-price);
				etype = MetricsManager.ESpentCurrency.sc_plunder;
				currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.sc_plunder, junkyard_sku);
				pass = (price <= InstanceManager.MyUserData.softCurrency);
			} else if (def.Has(KEY_PRICE_PC)) {
				price = def.GetAsInt(KEY_PRICE_PC, 0);
				currentTransaction = Transaction.GetPremiumCurrencyTransaction(-price);
				etype = MetricsManager.ESpentCurrency.pc_plunder;
				currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.pc_plunder, junkyard_sku);
				pass = (price <= InstanceManager.MyUserData.premiumCurrency);
			} else {
				currentTransaction = Transaction.GetSoftCurrencyTransaction(0);
			}
			if (currentTransaction != null) {
				// An affordable purchase goes straight to the callback; otherwise
				// LackOfResourcesController takes the transaction and calls
				// ProcessTransactionSuccessfull with the outcome.
				if (pass) {
					ProcessTransactionSuccessfull (currentTransaction, true);
				} else {
					InstanceManager.LackOfResourcesController.ProcessTransaction (currentTransaction, ProcessTransactionSuccessfull, etype, junkyard_sku);
				}
			}
		} else {
			errMsg = "SKU "+junkyard_sku+" not found";
		}

		// errMsg is set only when the junkyard definition is missing.
		if (!string.IsNullOrEmpty(errMsg)) {
			Debug.LogError("Plunder - "+errMsg);
		}
	}

	/// <summary>
	/// Performs the stored currentTransaction, then draws rewards for the free, sc and pc options
	/// in that order. All three draws advance their context's cursor, but only those up to
	/// plunderChoosen are granted and added to the request; with plunderChoosen 1 the free and sc
	/// rewards are given while the pc one is only recorded.
	/// </summary>
	private void ProcessTransactionSuccessfull(Transaction tr, bool success) {
        if (success) {
            currentTransaction.Perform(true);
            List<Transaction> rewards = new List<Transaction>();
            JSONClass chosenPlunderJson = new JSONClass();
            // Each option draws from the context of its own item sku, so options that share a
            // context take consecutive elements.
            string roomPlunderFreeSku = GetItemPlunderFreeSku();
            bool shouldRetrieveReward = true;
            int plunderIndex = 0;
            rewardData[plunderIndex] = GetRewards(roomPlunderFreeSku, shouldRetrieveReward, chosenPlunderJson, plunderTypes[plunderIndex]);
            if (shouldRetrieveReward) {
                rewards.Add(GetRewardTransaction(rewardData[plunderIndex]));
            }		

            roomPlunderFreeSku = GetItemPlunderSCSku();
            shouldRetrieveReward = (plunderChoosen > 0);
            plunderIndex = 1;
            rewardData[plunderIndex] = GetRewards(roomPlunderFreeSku, shouldRetrieveReward, chosenPlunderJson, plunderTypes[plunderIndex]);
            if (shouldRetrieveReward) {
                rewards.Add(GetRewardTransaction(rewardData[plunderIndex]));
            }

            roomPlunderFreeSku = GetItemPlunderPCSku();
            shouldRetrieveReward = (plunderChoosen > 1);
            plunderIndex = 2;
            rewardData[plunderIndex] = GetRewards(roomPlunderFreeSku, shouldRetrieveReward, chosenPlunderJson, plunderTypes[plunderIndex]);
            if (shouldRetrieveReward) {
                rewards.Add(GetRewardTransaction(rewardData[plunderIndex]));
            }

            // chosenPlunderJson now holds one row per successful draw, keyed by option type, plus
            // the purchased option.
            chosenPlunderJson["purchased"] = plunderTypes[plunderChoosen];
            InstanceManager.RequestNetwork.BuyJunkyard(junkyardSku, currentTransaction, rewards, chosenPlunderJson);
            InstanceManager.DailyMissionsController.Notify_CollectPlunder(junkyardSku);
            if (this.OnSuccess != null) {
                this.OnSuccess();
            }
        } else {
            // A failed transaction grants nothing and clears the in-use flag.
            this.plunderInUse = false;
        }
	}
	
	/// <summary>
	/// Turns a reward into a raw transaction string by type and wraps it in a new Transaction:
	/// rooms add one unit of the room sku, currencies add the amount. Errors and unmatched types
	/// give null.
	/// </summary>
	private Transaction GetRewardTransaction(RewardData rd) {
		string rewardTr = null;
		if (!rd.error) {
			switch (rd.type) {
			// Items
				case "room":
				case "room_sku":
					rewardTr = Transaction.GetRoomRawTransaction(rd.sku, 1);
					break;
			// Currencies
				case "sc":
					rewardTr = Transaction.GetSoftCurrencyRawTransaction(rd.amount);
					break;
				case "pc":
					rewardTr = Transaction.GetPremiumCurrencyRawTransaction(rd.amount);
					break;
				case "r1":
					rewardTr = Transaction.GetR1CurrencyRawTransaction(rd.amount);
					break;
				case "r2":
					rewardTr = Transaction.GetR2CurrencyRawTransaction(rd.amount);
					break;
				case "r3":
					rewardTr = Transaction.GetR3CurrencyRawTransaction(rd.amount);
					break;
			}
		}
		Transaction rewardTransaction = null;
		if (!string.IsNullOrEmpty(rewardTr)) {
			rewardTransaction = Transaction.GetTransaction();
			rewardTransaction.JoinRaw(rewardTr, false);
		}
		return rewardTransaction;
	}
	
	/// <summary>
	/// Draws one reward for the item's context. On error a popup shows the message, and the reward
	/// comes back without a JSON row and without given set.
	/// </summary>
	private RewardData GetRewards(string _junkyardSku, bool given, JSONNode json, string type)
	{	
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _junkyardSku);
		string context = RulesManager.Instance.GetSequenceContext(def);
		RewardData rewards = GetRandonReward(context);
		if (rewards.error) {
			InstanceManager.PopupFactory.ShowNotificationPopup("Plunder error", rewards.errorMsg, null, null);
			return rewards;
		}
		// Must follow GetRandonReward, which fills the debug fields read below.
		rewards.given = given;
		JSONClass debugInfo = new JSONClass();
		debugInfo["debug_currenContenxt"] = context;
		debugInfo["debug_currentIndex"] =  debugCurrentIndex.ToString();
		debugInfo["debug_currentSequence"] =  debugCurrentSequence;
		debugInfo["debug_currentSequenceSku"] =  debugCurrentSequenceSku;
		debugInfo["debug_currentSequenceElementSku"] =  debugCurrentSequenceElementSku;
		
		// The row is keyed by the option type, so each of the three options writes its own entry.
		json[type] = GetJSONInfo (_junkyardSku, debugCurrentSequenceElementSku, rewards, debugInfo);
		
		// Granted rewards are applied locally at once with a gain metric; room rewards also report
		// the item gain by plunder kind and refresh the hangar.
		if(given) {
			Transaction rewardTransaction = GetRewardTransaction(rewards);
			if (rewardTransaction != null) {
				rewardTransaction.Metrics_NotifyGainCurrency (MetricsManager.EGainCurrency.plunder);
				rewardTransaction.Perform(false);
			}
			switch (rewards.type) {
				case "room":
				case "room_sku":
					MetricsManager.EItemAction ieType = MetricsManager.EItemAction.free_plunder;
					// The metric kind comes from comparing the option type with plunderTypes; any
					// other type counts as a free plunder.
					if (type == plunderTypes[1]) {
						ieType = MetricsManager.EItemAction.sc_plunder;
					} else if (type == plunderTypes[2]) {
						ieType = MetricsManager.EItemAction.pc_plunder;
					}
					InstanceManager.MetricsManager.PlayerGainOrLostItem (rewards.sku, ieType);
					EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshShips);
					break;
			}
		}
		return rewards;
	}
	
	
	/// <summary>
	/// Builds the payload row for one draw. roomSku appears only when the reward has a sku, which
	/// room rewards set and currency rewards leave null.
	/// </summary>
	private JSONNode GetJSONInfo(string itemJunkyardSku, string sequenceElementSku, RewardData rd, JSONNode debugInfo) {
		JSONClass jsonRow = new JSONClass();
		jsonRow["itemJunkyardSku"] = itemJunkyardSku;
		if(!string.IsNullOrEmpty(rd.sku)) {
			jsonRow["roomSku"] = rd.sku;
		}
		if (rd.type == "room" || rd.type == "room_sku") {
			jsonRow["itemRoomSku"] = rd.itemRoomSku;
		}
			
		jsonRow["type"] = rd.type;
		// Sent as text, and 0 for room rewards.
		jsonRow["amount"] = rd.amount.ToString();
		if(rd.nextSequenceSku != null) {
			jsonRow["nextSequenceSku"] = rd.nextSequenceSku;
		}
		// A null element sku becomes the empty string, so the key always holds a string.
		if (sequenceElementSku == null) {
			sequenceElementSku = string.Empty+sequenceElementSku;
		}
		jsonRow["sequenceElementSku"] = sequenceElementSku;
		// Debug info is included only when the config asks for verbose junkyard data.
		if(InstanceManager.Config.UseDebugJunkyardVerbose()) {
			jsonRow["debugInfo"] = debugInfo;
		}
		return jsonRow;
	}
	
	/// <summary>
	/// Lazily finds the largest maxSC among sc sequence elements and caches it. The marker is -1;
	/// when no sc element exists the value stays -1 and the scan repeats on every call.
	/// </summary>
	public int GetMaxSCReward() {
		if (maxSCReward == -1) {
			Dictionary<string, DefinitionNode> dict = DefinitionsManager.Instance.GetDefinitions ("sequenceElement");
			if (dict != null) {
				foreach (DefinitionNode obj in dict.Values) {
					if (obj.Get ("elementType") == "sc") {
						maxSCReward = UnityEngine.Mathf.Max (maxSCReward, obj.GetAsInt ("maxSC", 0));
					}
				}
			}
		}
		return maxSCReward;
	}



    /// <summary>
    /// Per-context cursor: the sku of the active sequence, the index of the next element and the
    /// element count. As a struct it is copied out of sequenceCounter and must be stored back after
    /// changes.
    /// </summary>
    private struct SequenceData {
		public string sku;
		public int index;
		public int maxIndex;
	}

    /// <summary>
    /// -1 means GetMaxSCReward has not computed a value yet.
    /// </summary>
    private int maxSCReward = -1;
    /// <summary>
    /// Option names by index; they key the JSON rows, fill the purchased field and line up with
    /// rewardData and plunderChoosen.
    /// </summary>
    private string[] plunderTypes = new string[]{"free", "sc", "pc"};
}    
