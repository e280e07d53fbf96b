/*
 * Collects one battle change set: who caused it, the subject and target ids, and one UserDelta per
 * user id. It is filled from a JSON array or from a list of Delta messages, and the Get methods
 * sum figures over all users. Instances and their UserDeltas are pooled. GetClone takes an
 * instance from the pool and deep-copies into it. DisposeClone resets the state, returning every
 * UserDelta to its pool, before returning itself.
 */
using System.Collections.Generic;
using SimpleJSON;
using GameMessage;

public class DeltaState
{
	public Delayed.DelayedOrigin	origin;
	public long					owner = -1;
	public int					subjectId = -1;
	public long					targetUserId = -1;
	public int					targetId = -1;
	/// <summary>
	/// Keyed by user id with at most one UserDelta per user, added through AddUser or the From
	/// methods.
	/// </summary>
	public Dictionary<long,UserDelta>	usersDelta;

	public DeltaState()
	{
		usersDelta = new Dictionary<long,UserDelta>();
	}

	// Pooling stuff
	public static Pool<DeltaState> pool = new Pool<DeltaState>();



	// Util

	public DeltaState GetClone()
	{
		DeltaState lclone = pool.GetFromPool();
		// Reset is needed because a pooled instance may still hold values and user deltas from
		// earlier use.
		lclone.Reset();
		lclone.owner = owner;
		lclone.subjectId = subjectId;
		lclone.targetUserId = targetUserId;
		lclone.targetId = targetId;
		foreach(KeyValuePair<long, UserDelta> uid in usersDelta)
		{
			lclone.usersDelta.Add(uid.Key, uid.Value.GetClone());
		}
		return lclone;
	}

	public void DisposeClone()
	{
		Reset();
		pool.ReturnToPool(this);
	}

	public void Reset()
	{
		owner = -1;
		subjectId = 0;
		targetUserId = 0;
		targetId = 0;
		// Each UserDelta goes back to its pool before the dictionary is cleared, so those entries
		// must not be used afterwards.
		foreach(KeyValuePair<long, UserDelta> uid in usersDelta)
		{
			uid.Value.DisposeClone();
		}
		usersDelta.Clear();
	}

	public void FromJSON(JSONNode json)
	{
		// Expects an array of objects, each with a uid. The uid becomes the key, and the whole
		// object goes to UserDelta.FromJSON. Dictionary.Add throws if a uid repeats or is already
		// present, so call this on a reset instance.
		JSONArray userDeltas = json as JSONArray;
		for(int i=0; i<userDeltas.Count; ++i)
		{
			JSONClass j = userDeltas[i] as JSONClass;
			long userUid = j["uid"].AsLong;

			UserDelta delta = UserDelta.pool.GetFromPool();
			delta.FromJSON(j);

			usersDelta.Add(userUid, delta);
		}
	}

	public void FromMessage( List<Delta> data  )
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Delta mydelta = data[ i ];

			UserDelta delta = UserDelta.pool.GetFromPool();
			delta.FromMessage( mydelta );

			// The same rule applies here: a userId already in the dictionary makes Add throw.
			usersDelta.Add( mydelta.userId, delta );
		}
	}

	public void Dump()
	{
		Debug.Log("[DS] =============================");

		Debug.Log("[DS] Origin: " + origin);
		Debug.Log("[DS] Owner: " + owner);
		Debug.Log("[DS] Subject Id: " + subjectId);
		Debug.Log("[DS] Target User Id: " + targetUserId);
		Debug.Log("[DS] Target Id: " + targetId);

		foreach(KeyValuePair<long, UserDelta> ownDelta in usersDelta)
		{
			Debug.Log("[DS] --------------");
			Debug.Log("[DS] Uid: "+ownDelta.Key);
			ownDelta.Value.Dump();
			Debug.Log("[DS] --------------");
		}
		Debug.Log("[DS] =============================");
	}

	public void AddCancelled(long owner, int _id, float _count, int _dps)
	{
		// AddUser creates the entry first, so the indexer below always finds one.
		AddUser(owner);
		usersDelta[owner].AddCancelled(_id, _count, _dps);
	}

	// STATIC INFO

	public float GetRoomsDamage()//do not name this GetRoomsHP() as this is the GET of nothing (nor a variable). Variables are called roomsHP, where you have the dicctionary id:hp.  
	{
		float damage = 0;
		foreach(KeyValuePair<long, UserDelta> ownDelta in usersDelta)
		{
			damage += ownDelta.Value.GetRoomsDamage();
		}
		return damage;
	}

	public float GetDronesDamage()
	{
		float damage = 0;
		foreach(KeyValuePair<long, UserDelta> ownDelta in usersDelta)
		{
			damage += ownDelta.Value.GetDronesDamage();
		}
		return damage;
	}


	// Cantidad total de afectados entre todos los usuarios
	public int GetNumAffected()
	{
		int num = 0;
		foreach(KeyValuePair<long, UserDelta> ownDelta in usersDelta)
		{
			// Counts the entries in each user's roomsHP and dronesHP, so an id listed under two
			// users counts twice.
			num += ownDelta.Value.roomsHP.Count;
			num += ownDelta.Value.dronesHP.Count;
		}
		return num;
	}

	public int GetTotalShipHP()
	{
		int hp = 0;
		foreach (KeyValuePair<long, UserDelta> ownDelta in usersDelta) 
		{
			hp += ownDelta.Value.shipHP;
		}
		return hp;
	}

	
	public int GetTotalShield()
	{
		int sd = 0;
		foreach (KeyValuePair<long, UserDelta> ownDelta in usersDelta) 
		{
			sd += ownDelta.Value.shield;
		}
		return sd;
	}

	public int GetTotalFlares()
	{
		int fl = 0;
		foreach (KeyValuePair<long, UserDelta> ownDelta in usersDelta) 
		{
			fl += ownDelta.Value.flare;
		}
		return fl;
	}

	/// <summary>
	/// Returns true as soon as any user reports remaining effects, and false when there are no
	/// users.
	/// </summary>
	public bool HasRemainingEffects()
	{
		foreach(KeyValuePair<long, UserDelta> ownDelta in usersDelta)
		{
			if(ownDelta.Value.HasRemainingEffects())
			{
				return true;
			}
		}
		return false;
	}

	public void AddUser(long userId)
	{
		if(!usersDelta.ContainsKey(userId))
		{
			// A new user gets a pooled UserDelta; an existing entry is left untouched.
			usersDelta.Add(userId, UserDelta.pool.GetFromPool());
		}
	}
}
