/*
 * Keeps string flags grouped by category and then by flag name, and sends writes and removals to
 * the server through InstanceManager.RequestNetwork. LoadData replaces the local map from a JSON
 * object without any network call. SetFlag, SetFlagAsBool, RemoveFlag and RemoveFlagsCategory
 * change the local map and then pass the same change to the network side. Every public method
 * turns a null category into DEFAULT_CATEGORY through GetCategoryNameOnServerSide, and the typed
 * getters parse the stored string, giving -1 when the flag is absent.
 */
using System.Collections.Generic;
using System;
using SimpleJSON;

public class FlagsData {
	public const string DEFAULT_CATEGORY = "default";
	public const string TUTORIAL_CATEGORY = "tutorial";
	/// <summary>
	/// DoSetFlag creates this on the first write, so it stays null until then and every reader
	/// checks for null first.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> flags;

	public FlagsData() {
	}	
	
	public void Clear() {
		if ( flags != null ) {
			flags.Clear();
		}
	}
	
	/**
	 * Format: { category: {
	 * 	flag0: value0,
	 * 	flag1: value1
	 * }}
	 */
	public void LoadData( JSONNode _data ) {
		// Loading replaces rather than merges, so flags held before the call are dropped.
		Clear();

		if ( _data != null ) {
			JSONClass categories = _data.AsObject;
			foreach ( KeyValuePair<string, JSONNode> category in categories.m_Dict ) {
				JSONClass flags2 = category.Value.AsObject;
				string categoryName = category.Key;
				foreach( KeyValuePair<string, JSONNode> flag in flags2.m_Dict ) {
					string flagName = flag.Key;
					// The JSONNode is converted to its string value. DoSetFlag is then called with
					// _storeInServer false, so loading issues no network request.
					string flagValue = flag.Value;
					
					// Store on local instance
					DoSetFlag( categoryName, flagName, flagValue, false );
				}
			}
		}
	}

	public void RemoveFlag(string _category, string _flag, bool _updateNow=false) {
		_category = GetCategoryNameOnServerSide( _category );
		if ( flags != null && flags.ContainsKey( _category ) ) {
			Dictionary<string, string> categoryFlags = flags[_category];
			if ( categoryFlags.ContainsKey( _flag ) ) {
				categoryFlags.Remove( _flag );
				// A category left empty is removed entirely, so ContainsFlag and the getters treat
				// it like a category that was never set.
				if ( categoryFlags.Count == 0 ) {
					flags.Remove( _category );
				}
				// The server is told only when the flag existed locally, so removing an unknown
				// flag does nothing.
				InstanceManager.RequestNetwork.RemoveFlag( _category, _flag, _updateNow );
			}
		}
	}

	public void RemoveFlagsCategory( string _category, bool _updateNow=false ) {
		_category = GetCategoryNameOnServerSide( _category );
		if ( flags != null && flags.ContainsKey( _category ) ) {
			flags.Remove( _category );
			InstanceManager.RequestNetwork.RemoveFlagsCategory( _category, _updateNow );
		}
	}
	
	public bool ContainsFlag( string _category, string _flag ) {
		bool contains = false;
		_category = GetCategoryNameOnServerSide( _category );
		if ( flags != null && flags.ContainsKey( _category ) ) {
			Dictionary<string, string> categoryFlags = flags[_category];
			contains = categoryFlags != null && categoryFlags.ContainsKey(_flag);
		}
		return contains;
	}
	
	public string GetFlagAsString( string _category, string _flag ) {
		_category = GetCategoryNameOnServerSide( _category );
		string result = null;
		if ( flags != null && flags.ContainsKey( _category ) ) {
			Dictionary<string, string> categoryFlags = flags[_category];
			if ( categoryFlags != null && categoryFlags.ContainsKey( _flag ) ) {
				result = categoryFlags[_flag];
			}
		}
		return result;
	}

	public int GetFlagAsInt( string _category, string _flag ) {
		// A missing flag gives -1, and a stored value that is not an integer string makes
		// Convert.ToInt32 throw a FormatException.
		int result = -1;
		string strValue = GetFlagAsString( _category, _flag );
		if ( strValue != null ) {
			result = Convert.ToInt32( strValue );
		}
		return result;
	}

	public double GetFlagAsDouble( string _category, string _flag ) {
		double result = -1;
		string strValue = GetFlagAsString( _category, _flag );
		if ( strValue != null ) {
			result = Convert.ToDouble( strValue );
		}
		return result;
	}

	public bool GetFlagAsBool( string _category, string _flag ) {
		int result = GetFlagAsInt( _category, _flag );
		// Only positive values count as true: "1" gives true, "0" gives false, and a missing flag
		// reads as -1 and so gives false.
		return (result > 0);
	}
	
	public long GetFlagAsLong( string _category, string _flag ) {
		long result = -1;
		string strValue = GetFlagAsString( _category, _flag );
		if ( strValue != null ) {
			result = Convert.ToInt64( strValue );
		}
		return result;
	}
	
	public void SetFlag( string _category, string _flag, string _value, bool updateNow=false ) {
		DoSetFlag( _category, _flag, _value, true, updateNow );
	}

	public void SetFlagAsBool( string _category, string _flag, bool _value, bool updateNow=false ) {
		// Booleans are stored as "1" or "0" so that GetFlagAsBool can read them back through
		// GetFlagAsInt.
		DoSetFlag( _category, _flag, _value? "1" : "0", true, updateNow );
	}

	private string GetCategoryNameOnServerSide( string _category ) {
		if (_category == null) _category = FlagsData.DEFAULT_CATEGORY;
		return _category;
	}

	private void DoSetFlag(string _category, string _flag, string _value, bool _storeInServer, bool updateNow=false) {
		
		// Check category name to be stored on server
		_category = GetCategoryNameOnServerSide(_category);
		
		// Make sure flags container exists
		if ( flags == null ) {
			flags = new Dictionary<string, Dictionary<string, string>>();
		}
		
		// Make sure account flags container exists
		Dictionary<string, string> categoryFlags;
		if ( flags.ContainsKey(_category) ) {
			categoryFlags = flags[_category];
		} else {
			categoryFlags = new Dictionary<string, string>();
			flags.Add(_category, categoryFlags);
		}
		
	    // Set flag
		if ( categoryFlags.ContainsKey( _flag ) ) {
	        categoryFlags[_flag] = _value;
	    } else {
	        categoryFlags.Add( _flag, _value );
	    }
		
		// Store on server?
		if (_storeInServer) {
			InstanceManager.RequestNetwork.SetFlag(_category, _flag, _value, updateNow);
		}
	}
}
