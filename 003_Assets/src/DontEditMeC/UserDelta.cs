/*
 * Carries one user's changes from a battle step: HP changes for the ship, shield, rooms and
 * drones, stun flags, cancelled damage, the next special and a three-state cloak flag. FromJSON
 * and FromMessage each start with Reset, so nothing from a previous use survives. Copies come from
 * a shared pool through GetClone and go back through DisposeClone, which resets first;
 * CancelledDamage entries follow the same pool pattern. SceneManager.ActionBetweenShips reads the
 * cloak setting.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// User delta.
/// nextSpecial : null by default
/// 
/// see Json documentation for more detail (doc/Json.md)
/// 
/// Every time need to return errors OR action results OR delayed effects, put it in a delta state here
/// </summary>
public class UserDelta {
	public static Pool<UserDelta> pool = new Pool<UserDelta>();
	public int shipHP;
	public int shield;
	public int shieldStunned;
	public int flare;
	public Dictionary<int, int> roomsHP = new Dictionary<int, int>();
	public Dictionary<int, int> dronesHP = new Dictionary<int, int>();
	/// <summary>
	/// Both parsers store 1 for stunned and -1 for not stunned.
	/// </summary>
	public Dictionary<int, int> stunned = new Dictionary<int, int>();
	public List<CancelledDamage> cancelled = new List<CancelledDamage>();
	public string nextSpecial = string.Empty;

	// Added cloak information
	public enum EBool {
		None,
		True,
		False
	}
	/// <summary>
	/// None means this delta says nothing about cloak, and ActionBetweenShips then leaves the ship
	/// unchanged.
	/// </summary>
	private EBool cloak;

	/// <summary>
	/// Deep copy: the dictionaries are rebuilt and each cancelled entry is cloned. The pooled
	/// object is reset first because it may still hold an earlier user's data.
	/// </summary>
	public UserDelta GetClone() {
		UserDelta clone = pool.GetFromPool();
		clone.Reset();
		clone.shipHP = shipHP;
		clone.shield = shield;
		clone.shieldStunned = shieldStunned;
		clone.flare = flare;
		foreach(KeyValuePair<int, int> kvp in roomsHP) {
			clone.roomsHP.Add(kvp.Key, kvp.Value);
		}
		foreach(KeyValuePair<int, int> kvp in dronesHP) {
			clone.dronesHP.Add(kvp.Key, kvp.Value);
		}
		foreach(KeyValuePair<int, int> kvp in stunned) {
			clone.stunned.Add(kvp.Key, kvp.Value);
		}
		foreach(CancelledDamage cd in cancelled) {
			clone.cancelled.Add(cd.GetClone());
		}
		clone.nextSpecial = nextSpecial;
		clone.cloak = cloak;

		return clone;
	}
	
	public void DisposeClone() {
		Reset();
		pool.ReturnToPool(this);
	}
	
	public void Reset() {
		shipHP = 0;
		shield = 0;
		shieldStunned = 0;
		flare = 0;
		roomsHP.Clear();
		dronesHP.Clear();
		stunned.Clear();
		// Each cancelled entry is handed back to its pool before the list is emptied.
		for(int i=0; i<cancelled.Count; i++) {
			cancelled[i].DisposeClone();
		}
		cancelled.Clear();
		nextSpecial = string.Empty;
		cloak = EBool.None;
	}
	
	/// <summary>
	/// True when any HP, shield or flare change is nonzero or any stun entry exists. shieldStunned,
	/// cancelled damage, nextSpecial and cloak do not count. A roomsHP value of 0 is ignored, but a
	/// stunned value of -1 counts.
	/// </summary>
	public bool HasRemainingEffects() {
		if(shipHP != 0)
			return true;
		if(shield != 0)
			return true;
		if(flare != 0)
			return true;
		foreach(KeyValuePair<int, int> kvp in roomsHP) {
			if(kvp.Value != 0) {
				return true;
			}
		}
		foreach(KeyValuePair<int, int> kvp in dronesHP) {
			if(kvp.Value != 0) {
				return true;
			}
		}
		if(stunned.Count > 0)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Keys are read only when present, so absent fields keep their reset values, and JSON
	/// maxShield maps to shieldStunned. Room, drone and stun keys go through Int32.Parse, which
	/// throws on non-numeric keys.
	/// </summary>
	public void FromJSON(SimpleJSON.JSONClass data) {
		Reset();
		if(data.m_Dict.ContainsKey("shipHp")) {
			shipHP = data["shipHp"].AsInt;
		}
		if(data.m_Dict.ContainsKey("shield")) {
			shield = data["shield"].AsInt;
		}
		if(data.m_Dict.ContainsKey("maxShield")) {
			shieldStunned = data["maxShield"].AsInt;
		}
		if(data.m_Dict.ContainsKey("flare")) {
			flare = data["flare"].AsInt;
		}
		if(data.m_Dict.ContainsKey("roomsHp")) {
			SimpleJSON.JSONClass oData = data["roomsHp"].AsObject;
			foreach(KeyValuePair<string, SimpleJSON.JSONNode> kvp in oData.m_Dict) {
				roomsHP.Add(System.Int32.Parse(kvp.Key), kvp.Value.AsInt);
			}
		}
		if(data.m_Dict.ContainsKey("dronesHp")) {
			SimpleJSON.JSONClass oData = data["dronesHp"].AsObject;
			foreach(KeyValuePair<string, SimpleJSON.JSONNode> kvp in oData.m_Dict) {
				dronesHP.Add(System.Int32.Parse(kvp.Key), kvp.Value.AsInt);
			}
		}
		if(data.m_Dict.ContainsKey("stunned")) {
			SimpleJSON.JSONClass oData = data["stunned"].AsObject;
			foreach(KeyValuePair<string, SimpleJSON.JSONNode> kvp in oData.m_Dict) {
				bool _value = kvp.Value.AsBool;
				if(_value) {
					stunned.Add(System.Int32.Parse(kvp.Key), 1);
				}
				else {
					stunned.Add(System.Int32.Parse(kvp.Key), -1);
				}
			}
		}
		if(data.m_Dict.ContainsKey("cancelled")) {
			SimpleJSON.JSONArray cancelledData = data.m_Dict["cancelled"].AsArray;
			foreach(SimpleJSON.JSONNode cancelledNode in cancelledData) {
				AddCancelled(cancelledNode["room"].AsInt,
				             cancelledNode["count"].AsFloat,
				             cancelledNode["dps"].AsInt);
			}
		}
		// A missing cloak key leaves None, so the delta does not alter cloak.
		if(data.m_Dict.ContainsKey("cloak")) {
			SetCloakFromBool(data.m_Dict["cloak"].AsBool);
		}
		else {
			Cloak = EBool.None;
		}
	}
	
	/// <summary>
	/// Same mapping as FromJSON but read from the network message. Cloak is not read, so it stays
	/// None after Reset. A repeated system id in any list makes Dictionary.Add throw.
	/// </summary>
	public void FromMessage(GameMessage.Delta data) {
		Reset();
		shipHP = data.shipHp;
		shield = data.shield;
		shieldStunned = data.maxShield;
		flare = data.flare;
		
		int i = 0;
		int l = 0;
		l = data.roomsHp.Count;
		for (i=0; i<l; i++) {
			GameMessage.Delta.SystemDelta sd = data.roomsHp[i];
			roomsHP.Add(sd.systemId, sd.hp);
		}
		
		l = data.dronesHp.Count;
		for (i=0; i<l; i++) {
			GameMessage.Delta.SystemDelta sd = data.dronesHp[i];
			dronesHP.Add(sd.systemId, sd.hp);
		}
		
		l = data.stunned.Count;
		for(i=0;i<l;i++) {
			GameMessage.Delta.SystemFlag sf = data.stunned[i];
			if(sf.active) {
				stunned.Add(sf.systemId, 1);
			}
			else {
				stunned.Add(sf.systemId, -1);
			}
		}
		
		l = data.cancelled.Count;
		for(i=0; i<l; i++) {
			GameMessage.Delta.CancelledDamage snlcanc = data.cancelled[i];
			AddCancelled(snlcanc.systemId, snlcanc.count, snlcanc.dps);
		}
		
		nextSpecial = data.nextSpecial;
	}
	
	public void Dump() {
		Debug.Log("[DS] === User Delta State ===");
		if(shipHP != 0)
			Debug.Log("[DS] Ship HP: " + shipHP);
		if(shield != 0)
			Debug.Log("[DS] Shield: " + shield);
		if(shieldStunned != 0)
			Debug.Log("[DS] Shield Stunned: " + shieldStunned);
		if(flare != 0)
			Debug.Log("[DS] Flares: " + flare);
		if(roomsHP.Count > 0) {
			Debug.Log("[DS] Rooms HP:");
			foreach(KeyValuePair<int, int> kvp in roomsHP) {
				Debug.Log("[DS] " + kvp.Key + " -> " + kvp.Value);
			}
		}
		if(dronesHP.Count > 0) {
			Debug.Log("[DS] Drones HP:");
			foreach(KeyValuePair<int, int> kvp in dronesHP) {
				Debug.Log("[DS] " + kvp.Key + " -> " + kvp.Value);
			}
		}
		if(stunned.Count > 0) {
			Debug.Log("[DS] Stunned:");
			foreach(KeyValuePair<int, int> kvp in stunned) {
				Debug.Log("[DS] " + kvp.Key + " -> " + kvp.Value);
			}
		}
		if(cancelled.Count > 0) {
			Debug.Log("[DS] Cancelled:");
			foreach(CancelledDamage cd in cancelled) {
				cd.Dump();
			}
		}
		if(!string.IsNullOrEmpty(nextSpecial)) {
			Debug.Log("[DS] Next Special: " + nextSpecial);
		}
		Debug.Log("[DS] Cloak " + Cloak);
		Debug.Log("[DS] ===================");
	}
	
	/// <summary>
	/// Sums only negative entries, so the result is zero or negative. For example, {1: -30, 2: 10,
	/// 3: -5} gives -35.
	/// </summary>
	public float GetRoomsDamage() {
		float _dmg = 0f;
		foreach(KeyValuePair<int, int> kvp in roomsHP) {
			if(kvp.Value < 0) {
				_dmg += kvp.Value;
			}
		}
		return _dmg;
	}
	
	public float GetDronesDamage() {
		float _dmg = 0f;
		foreach(KeyValuePair<int, int> kvp in dronesHP) {
			if(kvp.Value < 0) {
				_dmg += kvp.Value;
			}
		}
		return _dmg;
	}
	
	/// <summary>
	/// Entries come from CancelledDamage.pool; Reset later hands them back through DisposeClone.
	/// </summary>
	public void AddCancelled (int _id, float _count, int _dps) {
		CancelledDamage cd = CancelledDamage.pool.GetFromPool();
		cd.id = _id;
		cd.count = _count;
		cd.dps = _dps;
		cancelled.Add(cd);
	}
	
	/// <summary>
	/// As a struct, every copy read from the list or returned by GetClone is independent of the
	/// others.
	/// </summary>
	public struct CancelledDamage {
		public int id;
		public float count;
		public int dps;
		
		public static Pool<UserDelta.CancelledDamage> pool = new Pool<UserDelta.CancelledDamage>();
		
		public void Dump() {
			Debug.Log("[DS] ID: " + id + " Count: " + count + " DPS: " + dps);
		}

		public void Reset () {
			id = 0;
			count = 0;
			dps = 0;
		}
		
		public UserDelta.CancelledDamage GetClone() {
			UserDelta.CancelledDamage clone = pool.GetFromPool();
			clone.id = id;
			clone.count = count;
			clone.dps = dps;
			return clone;
		}
		
		public void DisposeClone() {
			Reset();
			pool.ReturnToPool(this);
		}
	}

	public EBool Cloak {
		set {
			cloak = value;
		} get {
			return cloak;
		}
	}

	// BEGIN
	// These Apis are left for backwards compatiblity, but will soon be removed.
	public void SetCloakFromBool(bool _value) {
		Cloak = _value ? EBool.True : EBool.False;
	}

	/// <summary>
	/// None and False both read as false.
	/// </summary>
	public bool GetCloakAsBool() {
		return Cloak == EBool.True;
	}
	// END
}
