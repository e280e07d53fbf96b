using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;


/// <summary>
/// Collects currency and item amounts from raw strings of the form "code:amount", with entries
/// joined by commas. Positive amounts are gains and negative ones are costs. Perform applies them
/// to the local user data.
/// </summary>
public class Transaction {
	//------------------------------------------------------------------------//
	// CONSTANTS															  //
	//------------------------------------------------------------------------//
	public const string CURRENCY_SOFT_CURRENCY 	= "sc";
	public const string CURRENCY_PREMIUM_CURRENCY 	= "pc";
	public const string CURRENCY_ROOM 			= "room";
	public const string CURRENCY_FEAT_CURRENCY 	= "fc";
	public const string CURRENCY_R1 = "R1";
	public const string CURRENCY_R2 = "R2";
	public const string CURRENCY_R3 = "R3";
	private const string CURRENCY_BATON			= "baton";

	private const char SEPARATOR_CURRENCIES = ',';
	private const char SEPARATOR_PARAMS = ':';

	private const string LOG_CHANNEL = "Transaction";

	//------------------------------------------------------------------------//
	// STATIC METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary> Obtaing a reusable temporal transaction </summary>
	static private Transaction transactionTemp;
	/// <summary>
	/// Returns one shared instance that is cleared on every call, so a caller must finish with it
	/// before anyone asks for it again.
	/// </summary>
	static public Transaction GetTransactionTemp() {
		if(transactionTemp == null) {
			transactionTemp = GetTransaction();
		} else {
			transactionTemp.Clear();
		}
		
		return transactionTemp;
	}
	
	/// <summary> Returns a new transaction instance </summary>
	static public Transaction GetTransaction() {
		// Always a fresh instance.
		return new Transaction();
	}
	
	/// <summary> Notifies the pool a transaction is not being used anymore </summary>
	/// <param name="t"> Transaction to be disposed </param>
	static public void ReturnTransaction(Transaction t) {
	}
	
	/// <summary> Returns a transaction with the amount of currency </summary>
	static public Transaction GetSoftCurrencyTransaction(long _amount) {
		// A positive amount gives currency on Perform, and a negative amount charges it.
		Transaction t = GetTransaction();
		t.JoinRaw(GetSoftCurrencyRawTransaction(_amount));
		return t;
	}
	
	/// <summary> Returns a transaction with the amount of currency </summary>
	static public Transaction GetPremiumCurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetPremiumCurrencyRawTransaction(_amount));
		return t;
	}

	static public Transaction GetR1CurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetR1CurrencyRawTransaction(_amount));
		return t;
	}

	static public Transaction GetR2CurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetR2CurrencyRawTransaction(_amount));
		return t;
	}

	static public Transaction GetR3CurrencyTransaction(long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetR3CurrencyRawTransaction(_amount));
		return t;
	}
	
	static public Transaction GetItemTransaction(string _sku, long _amount) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetItemRawTransaction(_sku, _amount));
		return t;
	}
	
	/// <param name="_rawPriceFC"> Raw price in format sku:amount </param>
	static public Transaction GetPriceFCTransaction(string _rawPriceFC) {
		Transaction t = GetTransaction();
		t.JoinRaw(GetPriceFCRawTransaction(_rawPriceFC));
		return t;
	}
	
	/// <summary> Prepare the raw string to pay/earn an amount of soft currency </summary>
	static public string GetSoftCurrencyRawTransaction(long _amount) {
		// Example: 250 becomes "sc:250", and a negative amount keeps its minus sign, as in
		// "sc:-250".
		return CURRENCY_SOFT_CURRENCY + SEPARATOR_PARAMS + _amount;
	}
	
	/// <summary> Prepare the raw string to pay/earn an amount of premium currency </summary>
	static public string GetPremiumCurrencyRawTransaction(long _amount) {
		return CURRENCY_PREMIUM_CURRENCY + SEPARATOR_PARAMS + _amount;
	}
	
	/// <summary> Prepare the raw string to pay with feat currency </summary>
	static public string GetPriceFCRawTransaction(string _rawFeatCurrency) {
		return CURRENCY_FEAT_CURRENCY + SEPARATOR_PARAMS + _rawFeatCurrency;
	}
	
	/// <summary> Prepare the raw string to buy or earn an item </summary>
	static public string GetItemRawTransaction(string _sku, long _amount) {
		// Any code that is not a known currency is read back as an item sku, so the sku must not
		// contain ':' or ','.
		return _sku + SEPARATOR_PARAMS + _amount;
	}
	
	/// <summary> Prepare the raw string to buy or earn a room item</summary>
	static public string GetRoomRawTransaction(string _sku, long _amount) {
		// This entry has three fields, "room:sku:amount". The parsers read the amount at index 2
		// for this code.
		return CURRENCY_ROOM + SEPARATOR_PARAMS + _sku + SEPARATOR_PARAMS + _amount;
	}
	
	/// <summary> Prepare the raw string to get an amount of R1 currency </summary>
	static public string GetR1CurrencyRawTransaction(long _amount) {
		return CURRENCY_R1 + SEPARATOR_PARAMS + _amount;
	}

	/// <summary> Prepare the raw string to get an amount of R2 currency </summary>
	static public string GetR2CurrencyRawTransaction(long _amount) {
		return CURRENCY_R2 + SEPARATOR_PARAMS + _amount;
	}

	/// <summary> Prepare the raw string to get an amount of R3 currency </summary>
	static public string GetR3CurrencyRawTransaction(long _amount) {
		return CURRENCY_R3 + SEPARATOR_PARAMS + _amount;
	}

	/// <summary> Prepare the raw string to acquire a baton for mission </summary>
	static public string GetBatonRawTransaction(string _sku, int _amount, long _missionId) {
		// This entry has four fields, "baton:amount:sku:missionId". The amount sits at index 1, as
		// it does for ordinary currencies.
		return CURRENCY_BATON + SEPARATOR_PARAMS + _amount + SEPARATOR_PARAMS + _sku + SEPARATOR_PARAMS + _missionId;
	}
	
	/// <summary> Determine if a raw transaction has one or more currencies to process</summary>
	static public bool IsAValidRawTransaction(string _raw) {
		// Only checks for non-empty text, not the format.
		return _raw != null && _raw != string.Empty;
	}

	/// <summary> Join two raw transactions in one </summary>
	static public string JoinRawTransactions(string _t1, string _t2) {
		// Null or empty sides are dropped. Example: ("sc:10", "pc:2") gives "sc:10,pc:2", ("",
		// "pc:2") gives "pc:2", and two empty sides give "".
		string finalRawTransactions = string.Empty;
		
		if(IsAValidRawTransaction(_t1)) {
			finalRawTransactions = _t1;
		}
		
		if(IsAValidRawTransaction(_t2)) {
			if(IsAValidRawTransaction(finalRawTransactions)) {
				finalRawTransactions += SEPARATOR_CURRENCIES + _t2;
			} else {
				finalRawTransactions = _t2;
			}
		}
		
		return finalRawTransactions;
	}

	/// <summary> Given a raw transaction get its currency </summary>
	/// <param name="_rawTransaction"> format = currency1:amount1,currency2:type2:amount2 </param>
	/// <returns> Currency of the first raw transaction </returns>
	static public string GetCurrencyInRawTransaction(string _rawTransaction) {
		string currency = null;
		
		if(!string.IsNullOrEmpty(_rawTransaction)) {
			// The split is only on ':', so a joined raw returns the code of its first entry:
			// "sc:10,pc:2" gives "sc". Null or empty input returns null.
			string[] rawTransactionParams = _rawTransaction.Split(SEPARATOR_PARAMS);
			currency = rawTransactionParams[0];
		}
		
		return currency;
	}
	
	/// <summary> Given a raw transaction get its amount </summary>
	/// <param name="_rawTransaction"> format = currency:amount </param>
	/// <returns> Amount of the raw transaction </returns>
	static public string GetAmountInRawTransaction(string _rawTransaction) {
		string amountInRawTransaction = null;
		
		if(!string.IsNullOrEmpty(_rawTransaction)) {
			// Expects a single entry, because in a joined raw the amount field would span the
			// comma. Null or empty input returns null.
			string[] rawTransactionParams = _rawTransaction.Split(SEPARATOR_PARAMS);
			amountInRawTransaction = GetCurrencyAmountFromParams(rawTransactionParams);
		}
	
		return amountInRawTransaction;		
	}
	
	/// <summary> Given a raw transaction get its amount as long </summary>
	/// <param name="_rawTransaction"> format = currency:amount </param>
	/// <returns> Amount of the raw transaction </returns>
	static public long GetAmountInRawTransactionAsLong(string _rawTransaction) {
		long amountInRawTransaction = 0;

		if(!string.IsNullOrEmpty(_rawTransaction)) {
			string[] rawTransactionParams = _rawTransaction.Split(SEPARATOR_PARAMS);
			// Null or empty input returns 0. A non-numeric amount throws FormatException, and too
			// few fields throw IndexOutOfRangeException.
			amountInRawTransaction = GetCurrencyAmountFromParamsAsLong(rawTransactionParams);
		}
	
		return amountInRawTransaction;		
	}

	static private string GetCurrencyAmountFromParams(string[] _params) {
		int position = 1;
		switch(_params[0]) {
			case CURRENCY_ROOM:
				position = 2;
				break;
		}
		
		return position > -1 ? _params[position]: null;
	}

	static private long GetCurrencyAmountFromParamsAsLong(string[] _params) {
		// room and fc carry a sku before the amount, so it is read from index 2. All other codes
		// read it from index 1.
		int position = 1;
		switch(_params[0]) {
			case CURRENCY_ROOM:
			case CURRENCY_FEAT_CURRENCY:
				position = 2;
				break;
		}
		
		return position > -1 ? Convert.ToInt64(_params[position]) : 0;
	}
	
	/// <summary> Convert a string raw transaction in an array of raw string
	/// with each currency
	/// </summary>
	/// <param name="_rawTransaction"> Raw transaction to be transform into an array </param>
	static private string[] RawTransactionToParams(string _rawTransaction) {
		// Returns null for null or empty input, so callers check IsAValidRawTransaction first.
		return string.IsNullOrEmpty(_rawTransaction) ? null : _rawTransaction.Split(SEPARATOR_CURRENCIES);
	}

	//------------------------------------------------------------------------//
	// INSTANCE METHODS														  //
	//------------------------------------------------------------------------//	
	public bool IsConversionWithPCAllowed { get; set; }
	/// <summary>
	/// The conversion fields are rebuilt by breakDownCurrencies on the next read. The metrics state
	/// is kept, so Metrics_Perform still runs at most once per instance.
	/// </summary>
	public void Clear() {
		originalSoftCurrency = 0;
		originalPremiumCurrency = 0;
		
		originalR1Currency = 0;
		originalR2Currency = 0;
		originalR3Currency = 0;

		finalSoftCurrency = 0;
		finalPremiumCurrency = 0;
		
		finalR1Currency = 0;
		finalR2Currency = 0;
		finalR3Currency = 0;

		inventoryData = null;
		
		// Forces the next getter to recompute against the user's balances at that time.
		needsToBreakDownCurrencies = true;
		
		batonSku = null;
		batonAmount = 0;
		// -1 means no mission. It is only read when a baton sku is set.
		missionId = -1;
		
		hasBeenPerformed = false;
		rawPriceFC = null;
		
		// Clear turns conversion back on, so a caller that disabled it must disable it again after
		// clearing.
		IsConversionWithPCAllowed = true;
	}
	
	public long GetOriginalSoftCurrency() {
		return originalSoftCurrency;
	}
	
	private void SetOriginalSoftCurrency(long _value) {
		originalSoftCurrency = _value;
		// Only this setter marks the breakdown dirty. The premium and R setters leave the cached
		// final values as they are.
		needsToBreakDownCurrencies = true;
	}
	
	public long GetOriginalPremiumCurrency() {
		return originalPremiumCurrency;
	}
	
	private void SetOriginalPremiumCurrency(long _value) {
		originalPremiumCurrency = _value;
	}
	
	public long GetOriginalR1Currency() {
		return originalR1Currency;
	}

	public void SetOriginalR1Currency(long _value) {
		originalR1Currency = _value;
	}

	public long GetOriginalR2Currency() {
		return originalR2Currency;
	}

	public void SetOriginalR2Currency(long _value) {
		originalR2Currency = _value;
	}

	public long GetOriginalR3Currency() {
		return originalR3Currency;
	}

	public void SetOriginalR3Currency(long _value) {
		originalR3Currency = _value;
	}

	private void SetRawPriceFC(string _featCurrencySku, long _amount) {
		// Replaces any earlier fc price rather than adding to it. With a reversed sign, the stored
		// amount is negative.
		rawPriceFC = _featCurrencySku + SEPARATOR_PARAMS + _amount;
	}
	
	public string GetRawPriceFC() {
		return rawPriceFC;
	}
	
	public long GetConversionSoftCurrency() {
		// The conversion and final getters compute lazily. The first call fixes the values against
		// the balances at that moment, and later calls reuse them until something marks them
		// dirty.
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return conversionSoftCurrency;
	}
	
	public long GetConversionPremiumCurrency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return conversionPremiumCurrency;
	}
	
	public long GetConversionR1Currency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return conversionR1Currency;
	}

	public long GetConversionR2Currency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return conversionR2Currency;
	}

	public long GetConversionR3Currency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return conversionR3Currency;
	}

	public long GetFinalSoftCurrency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return finalSoftCurrency;
	}
	
	public long GetFinalPremiumCurrency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return finalPremiumCurrency;
	}
	
	public long GetFinalR1Currency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return finalR1Currency;
	}

	public long GetFinalR2Currency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return finalR2Currency;
	}

	public long GetFinalR3Currency() {
		if(needsToBreakDownCurrencies) {
			breakDownCurrencies();
		}
		return finalR3Currency;
	}

	public string BatonSku {
		get {
			return batonSku;
		}
	}
	
	/// <summary>Initialize the current transaction with a raw string</summary>
	/// <param name="_raw"> The raw transaction </param>
	public void JoinRaw(string _raw, bool _reverseSign = false) {
		if(IsAValidRawTransaction(_raw)) {
			string[] currencies = RawTransactionToParams(_raw);
			// Each comma-separated entry is parsed on its own. A malformed entry is logged and
			// skipped without stopping the rest.
			foreach(string currency in currencies) {
				AccumCurrency(currency, _reverseSign);
			}
		}
	}

	public string GetOriginalRaw() {
		// Rebuilds a raw string from the original amounts in the order sc, pc, R1, R2, R3, items,
		// rooms, skipping zeros. Baton and fc entries are not included. Example: soft -50 and R1 5
		// give "sc:-50,R1:5".
		string finalRaw = string.Empty;
		string temp = string.Empty;
		
		if(originalSoftCurrency != 0) {
			temp = GetSoftCurrencyRawTransaction(originalSoftCurrency);
			finalRaw = JoinRawTransactions(finalRaw, temp);
		}

		if(originalPremiumCurrency != 0) {
			temp = GetPremiumCurrencyRawTransaction(originalPremiumCurrency);
			finalRaw = JoinRawTransactions(finalRaw, temp);			
		}

		if(originalR1Currency != 0) {
			temp = GetR1CurrencyRawTransaction(originalR1Currency);
			finalRaw = JoinRawTransactions(finalRaw, temp);
		}

		if(originalR2Currency != 0) {
			temp = GetR2CurrencyRawTransaction(originalR2Currency);
			finalRaw = JoinRawTransactions(finalRaw, temp);
		}

		if(originalR3Currency != 0) {
			temp = GetR3CurrencyRawTransaction(originalR3Currency);
			finalRaw = JoinRawTransactions(finalRaw, temp);
		}

		if(inventoryData != null) {
			string itemSku;
			long itemAmount;
			
			// Handle the items
			Dictionary<string, long> items = inventoryData.GetItems(InventoryData.EItemType.ITEM);
			foreach(KeyValuePair<string, long> item in items) {
				itemSku		= item.Key;
				itemAmount	= item.Value;
				temp = GetItemRawTransaction(itemSku, itemAmount);
				finalRaw = JoinRawTransactions(finalRaw, temp);
			}
			// Handle the rooms
			items = inventoryData.GetItems(InventoryData.EItemType.ROOM);
			foreach(KeyValuePair<string, long> item in items) {
				itemSku		= item.Key;
				itemAmount	= item.Value;
				temp = GetRoomRawTransaction(itemSku, itemAmount);
				finalRaw = JoinRawTransactions(finalRaw, temp);
			}
		}

		return finalRaw;
	}
	
	/// <summary> Sends the transaction amounts to the server as cheats </summary>
	public void CheatServer() {
		// Sends the final amounts, so any premium conversion is already folded in. Zero amounts
		// are not sent.
		RequestNetwork RequestNetwork = InstanceManager.RequestNetwork;
		// Process the soft currency
		long softCurrency = GetFinalSoftCurrency();
		if(softCurrency != 0) {
			RequestNetwork.SendCheatAddCurrency(CURRENCY_SOFT_CURRENCY, softCurrency);
		}
		
		// Process the premium currency
		long premiumCurrency = GetFinalPremiumCurrency();
		if(premiumCurrency != 0) {
			RequestNetwork.SendCheatAddCurrency(CURRENCY_PREMIUM_CURRENCY, premiumCurrency);
		}
		
		// Process the items
		if(inventoryData != null) {
			Dictionary<string, long> items;
			
			// First check new backpack    
			items = inventoryData.GetItems(InventoryData.EItemType.ITEM);
			if(items != null) {
				foreach(KeyValuePair<string, long> item in items) {
					RequestNetwork.SendCheatAddCurrency("item", item.Value, item.Key);
				}
			}
			
			// Then rooms
			items = inventoryData.GetItems(InventoryData.EItemType.ROOM);            
			if(items != null) {
				foreach(KeyValuePair<string, long> item in items) {
					RequestNetwork.SendCheatAddCurrency(CURRENCY_ROOM, item.Value, item.Key);
				}
			}
		}
	}

	// Gets the User information
	private UserData GetUserData() {
		return InstanceManager.MyUserData;
	}

	public bool NeedsToConvertPCIntoResources() {
		// Recomputes unconditionally because the user's balances may have changed since the last
		// breakdown.
		breakDownCurrencies(); // to update final and conversion values
		return conversionPremiumCurrency != 0;
	}

	/// <summary> Process no negative values </summary>
	public bool HasEnoughResources() {
		// Recomputing here means the check uses the conversion as of now. With conversion on,
		// resource shortfalls have already moved into the premium total.
		breakDownCurrencies();
		
		UserData userData = GetUserData();
		
		bool hasEnoughResources = true;
		// Process the soft currency first
		if(finalSoftCurrency < 0) {
			hasEnoughResources = userData.softCurrency >= -finalSoftCurrency;
		}

		if(hasEnoughResources && finalR1Currency < 0) {
			hasEnoughResources = userData.R1 >= -finalR1Currency;
		}

		if(hasEnoughResources && finalR2Currency < 0) {
			hasEnoughResources = userData.R2 >= -finalR2Currency;
		}

		if(hasEnoughResources && finalR3Currency < 0) {
			hasEnoughResources = userData.R3 >= -finalR3Currency;
		}

		// Process the premium currency if still resources available
		if(hasEnoughResources && finalPremiumCurrency < 0) {
			// Premium is checked last because it carries both its own cost and the premium charged
			// for every resource conversion. Example: a cost of 100 soft with 60 held leaves final
			// soft at -60, which is covered. If SoftToPC(40) returns 2, final premium drops by 2
			// and must be covered here.
			hasEnoughResources = userData.premiumCurrency >= -finalPremiumCurrency;
		}
		
		return hasEnoughResources;
	}

	private void breakDownCurrencies() {
		UserData userData = GetUserData();
		// With no user data the flag is still cleared, so later getters return the previous final
		// and conversion values until something marks them dirty.
		if(userData == null) {
			LogError("UserData to be used to breakdown the currencies is null.");
			needsToBreakDownCurrencies = false;
			return;
		}
		
		// Final = original
		finalSoftCurrency = originalSoftCurrency;
		finalPremiumCurrency = originalPremiumCurrency;
		finalR1Currency = originalR1Currency;
		finalR2Currency = originalR2Currency;
		finalR3Currency = originalR3Currency;
		
		// Conversion = 0
		conversionSoftCurrency = 0;
		conversionPremiumCurrency = 0;
		conversionR1Currency = 0;
		conversionR2Currency = 0;
		conversionR3Currency = 0;

		// Only costs (negative originals) that exceed the balance are converted. Gains and premium
		// costs stay as they are.
		if(IsConversionWithPCAllowed) {
			// Process the soft currency first
			long softCurrency = GetOriginalSoftCurrency();
			if(softCurrency < 0) {
				softCurrency = -softCurrency;
				long accSoftCurrency = userData.softCurrency;			
				// If we don't have enough soft currency convert PC
				if(softCurrency > accSoftCurrency) {
					// Example: a cost of 100 soft with 60 held gives a conversion of 40 and final
					// soft of -60, exactly the balance. The premium for those 40 is subtracted
					// from both the conversion and the final premium.
					conversionSoftCurrency = softCurrency - accSoftCurrency;
					finalSoftCurrency += conversionSoftCurrency;
					// The int cast assumes the shortfall fits in an int.
					conversionPremiumCurrency += -RulesManager.Instance.SoftToPC((int)conversionSoftCurrency);
					finalPremiumCurrency += conversionPremiumCurrency;
				}
			}
			
			// R1 currency
			long r1Currency = GetOriginalR1Currency();
			if(r1Currency < 0) {
				r1Currency = -r1Currency;
				CheckCurrencyWithdrawn(r1Currency, userData.R1, ref conversionR1Currency, ref finalR1Currency, RulesManager.Instance.R1ToPC);
			}

			// R2 currency
			long r2Currency = GetOriginalR2Currency();
			if(r2Currency < 0) {
				r2Currency = -r2Currency;
				CheckCurrencyWithdrawn(r2Currency, userData.R2, ref conversionR2Currency, ref finalR2Currency, RulesManager.Instance.R2ToPC);
			}

			// R3 currency
			long r3Currency = GetOriginalR3Currency();
			if(r3Currency < 0) {
				r3Currency = -r3Currency;
				CheckCurrencyWithdrawn(r3Currency, userData.R3, ref conversionR3Currency, ref finalR3Currency, RulesManager.Instance.R3ToPC);
			}
		}

		needsToBreakDownCurrencies = false;
	}

	private void CheckCurrencyWithdrawn(long _originalCurrency, long _userCurrency, ref long _intOutConversionCurrency, ref long _inOutFinalCurrency, Func<int, int> conversionFunction) {
		// Same rule as for soft currency. Example: a cost of 30 R1 with 10 held gives a conversion
		// of 20 and final R1 of -10, and the premium from conversionFunction(20) is charged.
		if(_originalCurrency > _userCurrency) {
			_intOutConversionCurrency = _originalCurrency - _userCurrency;
			_inOutFinalCurrency += _intOutConversionCurrency;
			int conversionPC = -conversionFunction(((int)_intOutConversionCurrency));
			conversionPremiumCurrency += conversionPC;
			finalPremiumCurrency += conversionPC;
		}
	}

	// Performat transaction
	public void Perform(bool updateCurrencies = true) {
		UserData local = InstanceManager.MyUserData;

		if(inventoryData != null) {
			// Runs first so auto-consumable items become currency amounts before the final
			// currencies are read below.
			BreakdownAutoConsumable();

			// Handle the specific cases .. for example the bundles
			InventoryData inventory = local.inventoryData;
			if(inventory != null) {
				// Items
				Dictionary<string, long> items = inventoryData.GetItems(InventoryData.EItemType.ITEM);
				if(items != null) {
					string itemSku;
					long itemAmount;
					DefinitionsManager DM = DefinitionsManager.Instance;
					RulesManager rulesManager = RulesManager.Instance;
					foreach(KeyValuePair<string, long> item in items) {
						itemSku		= item.Key;
						itemAmount	= item.Value;
						DefinitionNode definitionNode = DM.GetDefinitionFromCategory("items", itemSku);
						if(definitionNode == null) {
							LogError("No item found for sku " + itemSku);
						} else {
							RulesManager.EItemType itemType = rulesManager.Items_GetEItemType(definitionNode);
							if(!RulesManager.Instance.Items_IsTypeAutoConsumable(itemType)) {
								// Auto-consumables were already folded into currency by
								// BreakdownAutoConsumable, so they are not added as items.
								inventory.AddAmount(InventoryData.EItemType.ITEM, itemSku, itemAmount);
							}
						}
					}
				}
				
				// Rooms
				items = inventoryData.GetItems(InventoryData.EItemType.ROOM); 
				if(items != null && items.Count > 0) {
					foreach(KeyValuePair<string, long> it in items) {
						inventory.AddAmount(InventoryData.EItemType.ROOM, it.Key, it.Value);
						
						// Add to exclamation mark? only needed for the skins (as items go too)
						if(inventory.GetAmount(InventoryData.EItemType.ROOM, it.Key) == 1){
							InstanceManager.MyUserData.inventoryData.exclamationMark.AddedNewItem(it.Key, inventoryData.GetRoomItemCategory(it.Key));
						}
					}
					EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);
				}
			}
		}

		// The first final getter computes the breakdown against the balance before any of these
		// additions. The values then stay fixed for the following lines.
		local.softCurrency += GetFinalSoftCurrency();
		local.premiumCurrency += GetFinalPremiumCurrency();
		if(GetFinalPremiumCurrency() < 0) {
			InstanceManager.AudioManager.PlayClip("sfx/Premium Currency", 1.0f);
		}

		local.R1 += GetFinalR1Currency();
		local.R2 += GetFinalR2Currency();
		local.R3 += GetFinalR3Currency();

		// Called after the balances change, but it reads the same cached final values.
		Metrics_Perform();

		if(BatonSku != null) {
			Mission mission = local.missionData.GetUnlockedMissionById(missionId);
			if(mission != null) {
				// A negative baton amount, as produced by a reversed sign, clears the baton rather
				// than granting it.
				mission.Goal.HasBaton = batonAmount > 0;
			}
		}

		if(updateCurrencies) {
			// Update the global info to inform the user what currencies are present
			EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateCurrencies);
		}

		hasBeenPerformed = true;
	}

	// Break down the automatic consumables into the currency
	// Remove them from the inventory
	public void BreakdownAutoConsumable() {
		if(inventoryData != null) {
			Dictionary<string, long> items = inventoryData.GetItems(InventoryData.EItemType.ITEM);
			if(items != null) {
				string itemSku;
				long itemAmount;
				DefinitionsManager DM = DefinitionsManager.Instance;
				RulesManager rulesManager = RulesManager.Instance;
				foreach(KeyValuePair<string, long> item in items) {
					itemSku		= item.Key;
					itemAmount	= item.Value;
					DefinitionNode definitionNode = DM.GetDefinitionFromCategory("items", itemSku);
					if(definitionNode == null) {
						LogError("No item found for sku " + itemSku);
					} else {
						RulesManager.EItemType itemType = rulesManager.Items_GetEItemType(definitionNode);
						if(RulesManager.Instance.Items_IsTypeAutoConsumable(itemType)) {
							// Negative amounts are logged and left in the inventory, so they are
							// never converted.
							if(itemAmount < 0) {
								LogError("An auto consumible item " + itemSku + " can't have a negative amount");
							} else {
								// Example: a use action of 50 with an amount of 3 adds 150 to the
								// matching original currency.
								long itemValue = rulesManager.Items_GetUseActionAsLong(definitionNode) * itemAmount;
								switch(rulesManager.Items_GetEItemType(definitionNode)) {
									case RulesManager.EItemType.PREMIUM_CURRENCY:
										SetOriginalPremiumCurrency(originalPremiumCurrency + itemValue);
										// Set explicitly because only the soft setter marks the
										// breakdown dirty.
										needsToBreakDownCurrencies = true;
									break;
									
									case RulesManager.EItemType.SOFT_CURRENCY:
										SetOriginalSoftCurrency(originalSoftCurrency + itemValue);
										needsToBreakDownCurrencies = true;
									break;

									case RulesManager.EItemType.R_1:
										SetOriginalR1Currency(originalR1Currency + itemValue);
										needsToBreakDownCurrencies = true;
									break;

									case RulesManager.EItemType.R_2:
										SetOriginalR2Currency(originalR2Currency + itemValue);
										needsToBreakDownCurrencies = true;
									break;

									case RulesManager.EItemType.R_3:
										SetOriginalR3Currency(originalR3Currency + itemValue);
										needsToBreakDownCurrencies = true;
									break;
								}
								// Zeroed so a later pass does not convert the same items again.
								inventoryData.SetAmount(InventoryData.EItemType.ITEM, itemSku, 0);
							}
						}
					}
				}
			}
		}
	}
	
	public bool HasBeenPerformed() {
		return hasBeenPerformed;
	}
	
	/// <summary>
	/// Verificate if the params are correct
	/// </summary>
	/// <returns>True if params are correct</returns>
	private bool VerifyCurrencyFromParams(string[] _params) {	
		// Counts fields only, not whether they are numeric: room and fc need 3, baton needs 4, and
		// everything else needs 2.
		bool correct = false;
		if(_params != null) {
			int paramsLength = _params.Length;
			if(paramsLength > 0) {
				switch (_params[0]) {
					case CURRENCY_ROOM:
					case CURRENCY_FEAT_CURRENCY:
						correct = paramsLength == 3;
						break;
					case CURRENCY_BATON:
						correct = paramsLength == 4;
						break;
					default:
						correct = paramsLength == 2;
						break;
				}
			}
		}
		return correct;
	}
	
	/// <summary>
	/// Reads the original amounts from before any conversion. Unknown codes return 0.
	/// </summary>
	public long GetAmountFromCurrencyType(string _currency) {
		long amount = 0;

		switch (_currency) {
			case CURRENCY_SOFT_CURRENCY:
				amount = this.originalSoftCurrency;
				break;
			case CURRENCY_PREMIUM_CURRENCY:
				amount = this.originalPremiumCurrency;
				break;
			case CURRENCY_R1:
				amount = this.originalR1Currency;
				break;
			case CURRENCY_R2:
				amount = this.originalR2Currency;
				break;
			case CURRENCY_R3:
				amount = this.originalR3Currency;
				break;
		}
		
		return amount;
	}
	
	/// <summary> Add amounts to the transaction depending on the currency received in _currency param </summary>
	/// <param name="_currency"> format = currency1:amount1,currency2:type2:amount2 </param>
	/// <param name="_reverseSign"> Useful to deal with spent vs win </param>
	private void AccumCurrency(string _currency, bool _reverseSign = false) {
		
		// Verificate correct params
		string[] currencyParams = _currency.Split(SEPARATOR_PARAMS);
		bool correct = VerifyCurrencyFromParams(currencyParams);
		
		// Params are correct accum the currency
		if(correct) {
			// Reversing the sign turns a price into a cost: "sc:100" reversed adds -100.
			long currencyAmount = GetCurrencyAmountFromParamsAsLong(currencyParams);
			if(_reverseSign) {
				currencyAmount = -currencyAmount;
			}
			
			switch (currencyParams[0]) {
				case CURRENCY_SOFT_CURRENCY:
					SetOriginalSoftCurrency(originalSoftCurrency + currencyAmount);
					break;
				case CURRENCY_PREMIUM_CURRENCY:
					SetOriginalPremiumCurrency(originalPremiumCurrency + currencyAmount);
					break;
				case CURRENCY_BATON:
					// A baton entry replaces the previous one rather than accumulating.
					batonAmount = (int)currencyAmount;
					batonSku = currencyParams[2];
					missionId = Convert.ToInt64(currencyParams[3]);
					break;
				case CURRENCY_ROOM:
					AddItemToInventory(InventoryData.EItemType.ROOM, currencyParams[1], currencyAmount);
					break;
				case CURRENCY_R1:
					SetOriginalR1Currency(originalR1Currency + currencyAmount);
					break;
				case CURRENCY_R2:
					SetOriginalR2Currency(originalR2Currency + currencyAmount);
					break;
				case CURRENCY_R3:
					SetOriginalR3Currency(originalR3Currency + currencyAmount);
					break;
				case CURRENCY_FEAT_CURRENCY:
					SetRawPriceFC(currencyParams[1], currencyAmount);
					break;
				default:
					// Any unrecognised code, including a misspelled currency, is treated as an
					// item sku.
					AddItemToInventory(InventoryData.EItemType.ITEM, currencyParams[0], currencyAmount);
					break;
			}
		} else {
			LogError("Currency " + _currency + " format is not valid.");
		}
	}
	
	private void AddItemToInventory(InventoryData.EItemType _type, string _sku, long _amount) {
		if(inventoryData == null) {
			// Created only on the first item or room entry, so inventoryData stays null for pure
			// currency transactions.
			inventoryData = new InventoryData(true);
		}
		inventoryData.AddAmount(_type, _sku, _amount);
	}
	
	public JSONNode ToJSON() {
		JSONNode json = new JSONClass();
		
		if(originalSoftCurrency != 0) {
			// Only non-zero original currencies are written, and items, rooms, baton and fc are
			// left out. A float holds integers exactly only up to 16,777,216.
			json.Add(CURRENCY_SOFT_CURRENCY, new JSONData((float)originalSoftCurrency));
		}

		if(originalPremiumCurrency != 0) {
			json.Add(CURRENCY_PREMIUM_CURRENCY, new JSONData((float)originalPremiumCurrency));
		}

		if(originalR1Currency != 0) {
			json.Add(CURRENCY_R1, new JSONData((float)originalR1Currency));
		}

		if(originalR2Currency != 0) {
			json.Add(CURRENCY_R2, new JSONData((float)originalR2Currency));
		}

		if(originalR3Currency != 0) {
			json.Add(CURRENCY_R3, new JSONData((float)originalR3Currency));
		}

		return json;
	}

    // DEBUG
    protected void Log(string _str) {
        Debug.Log(LOG_CHANNEL + _str);
    }

    protected void LogError(string _str) {
        Debug.LogError(LOG_CHANNEL + _str);
    }

    protected void LogWarning(string _str) {
        Debug.LogWarning(LOG_CHANNEL + _str);
    }

	public long originalSoftCurrency;
	public long originalPremiumCurrency;
	public long originalR1Currency;
	public long originalR2Currency;
	public long originalR3Currency;
	
	public long conversionPremiumCurrency;
	public long conversionSoftCurrency;
	public long conversionR1Currency;
	public long conversionR2Currency;
	public long conversionR3Currency;
	
	public long finalSoftCurrency;
	public long finalPremiumCurrency;
	public long finalR1Currency;
	public long finalR2Currency;
	public long finalR3Currency;
	
	public InventoryData inventoryData;

    private bool needsToBreakDownCurrencies;
	
	// baton specific.
	private string batonSku;
	private int batonAmount;
	private long missionId;

    private bool hasBeenPerformed;

    // Raw price in feat currency
    private string rawPriceFC;

	///Metrics///
	private bool metricsAlreadyPerformed;
	private bool metricsRewardTypeNotified;
	private MetricsManager.ERewardType metricsRewardType;
	private MetricsManager.EGainCurrency metricsGainCurrency;
	private MetricsManager.ESpentCurrency metricsSpentCurrency;
	/// <see cref="MetricsManager.PlayerSpentCurrency"/>
	public string metricsSpentItemSkuBought;

	public Transaction() {
		Clear();

		// The metrics fields default to "other" until a Notify call sets them.
		metricsRewardType		= MetricsManager.ERewardType.other;
		metricsGainCurrency		= MetricsManager.EGainCurrency.other;
		metricsSpentCurrency	= MetricsManager.ESpentCurrency.other;
		metricsSpentItemSkuBought = string.Empty;
	}

	public void Metrics_NotifyReward(MetricsManager.ERewardType rewardType) {
		this.metricsRewardType = rewardType;
		this.metricsRewardTypeNotified = true;
	}

	public void Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency gainCurrency) {
		this.metricsGainCurrency = gainCurrency;
	}

	public void Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency spentCurrency, string itemSkuBought = "notAnItem") {
		this.metricsSpentCurrency = spentCurrency;
		this.metricsSpentItemSkuBought = itemSkuBought;
	}

	private void Metrics_Perform() {
		// Runs at most once per instance, and Clear does not reset this flag.
		if(metricsAlreadyPerformed) {
			return;
		}

		metricsAlreadyPerformed = true;

		// checking for spent but that doesnt mean it has been spent. So what we want to track is actually the currency given by the user basically
		//  if it was within the possibilities this transaction can give.
		InstanceManager.MetricsManager.parameters.AddCurrency(GetFinalPremiumCurrency(), GetFinalSoftCurrency());

		// Not all the Transactions give a reward. Some of them `buys`.
		if(metricsRewardTypeNotified) {
			InstanceManager.MetricsManager.RewardReceived(metricsRewardType);
		}


		// Soft amounts are reported after conversion, so a converted purchase reports only the
		// part paid in soft currency. Example: a cost of 100 with 60 held reports 60 spent.
		if(GetFinalSoftCurrency() > 0) {
			InstanceManager.MetricsManager.PlayerGainCurrency(false, GetFinalSoftCurrency(), metricsGainCurrency);

		} else if(GetFinalSoftCurrency() < 0) {
			InstanceManager.MetricsManager.PlayerSpentCurrency(false, -GetFinalSoftCurrency(), metricsSpentItemSkuBought, metricsSpentCurrency);
		}


		// Gaining and spending Conversinal. On conversionl we dont have control over which currency our player spent. So we need to abort it if he had to convert to get what
		// he wanted.
		if(GetFinalPremiumCurrency() > 0) {
			InstanceManager.MetricsManager.PlayerGainCurrency(true, GetFinalPremiumCurrency(), metricsGainCurrency);

		} else if(GetFinalPremiumCurrency() < 0 && GetConversionPremiumCurrency() == 0) {
			InstanceManager.MetricsManager.PlayerSpentCurrency(true, -GetFinalPremiumCurrency(), metricsSpentItemSkuBought, metricsSpentCurrency);
		}
	}
}
