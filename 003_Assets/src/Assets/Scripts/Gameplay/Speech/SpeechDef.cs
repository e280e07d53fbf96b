using System.Collections.Generic;

/// <summary>
/// Holds one speech's character, descriptions, options with their icons and answers, and an
/// optional faction. The constructor is private, so the only way to build one is
/// GetSpeechOptionsSetDef.
/// </summary>
public class SpeechDef {
	//------------------------------------------------------------------------//
    // MEMBERS AND PROPERTIES												  //
    //------------------------------------------------------------------------//

    // Character
    private string m_character;
    //...but could be a reference to a tid

    // Are tids
    private bool m_areTids;

    // Descriptions
    private List<string> m_descriptions;

    // Options
    private List<string> m_options;
    private List<SpeechOption.EIconType> m_optionsIcons;
    //...but could be references to tids

    // Answers
    private List<SpeechTask.EAnswer> m_optionAnswers;

    // Faction
	private string m_faction;
	
	
	//------------------------------------------------------------------------//
    // GENERIC METHODS														  //
    //------------------------------------------------------------------------//
	private SpeechDef() {
		Clear();
	}

	//------------------------------------------------------------------------//
    // STATIC GETTERS														  //
    //------------------------------------------------------------------------//
    private static SpeechDef GetSpeechDef() {
        return new SpeechDef();
    }

    public static void ReturnSpeechDef(SpeechDef _value) {
        _value = null;
    }

    /// <summary>
    /// The lists are stored as the same references the caller passes in, not copies, so later
    /// changes by the caller show through the getters.
    /// </summary>
    public static SpeechDef GetSpeechOptionsSetDef(string _character, List<string> _descriptions, List<string> _options, List<SpeechOption.EIconType> _optionsIcons, List<SpeechTask.EAnswer> _optionAnswers, bool _areTids, string _faction) {
        SpeechDef r_def = GetSpeechDef();
        r_def.SetupOptionsSet(_character, _descriptions, _options, _optionsIcons, _optionAnswers, _areTids, _faction);
        return r_def;
    }

    //------------------------------------------------------------------------//
    // METHODS																  //
    //------------------------------------------------------------------------//	
    private void Clear() {
        // A def that has been cleared but not set up treats its texts as tids.
        m_areTids = true;
		m_character = null;
        m_descriptions = null;
        m_options = null;
        m_optionsIcons = null;
        m_optionAnswers = null;
        m_faction = null;
	}
	
	private void SetupOptionsSet(string _character, List<string> _descriptions, List<string> _options, List<SpeechOption.EIconType> _optionsIcons, List<SpeechTask.EAnswer> _optionAnswers, bool _areTids, string _faction) {
		m_character = _character;
        m_descriptions = _descriptions;
        m_options = _options;
        m_optionsIcons = _optionsIcons;
        m_optionAnswers = _optionAnswers;
        m_areTids = _areTids;
		m_faction = _faction;
	}

    public string Character {
        get { return m_character; }
    }

    public bool AreTids {
        get { return m_areTids; }
    }

	public List<string> Descriptions {
		get { return m_descriptions; }
	}
	
	public List<string> Options {
		get { return m_options; }
	}

    public List<SpeechOption.EIconType> OptionsIcons {
        get { return m_optionsIcons; }
    }

    public List<SpeechTask.EAnswer> OptionAnswers {
        get { return m_optionAnswers; }
    }

	/// <summary>
	/// Faction is private and is read only by ProcessTags. When it is null or empty, %faction%
	/// stays in the text as written.
	/// </summary>
	private string Faction {
		get { return m_faction; }
	}

	//------------------------------------------------------------------------//
	// CUSTOM METHODS														  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Processes all the tags inside the speeches (ie %faction%) to replace them with the actual values
	/// </summary>
	/// <param name="_task">The speech task to perform the replaces into</param>
	public void ProcessTags(SpeechTask _task) {
		// If the current speech is not from a faction, there's not much to do here
		if(_task != null && !string.IsNullOrEmpty(Faction)) {
			// For now it's only processing the %faction% tag
			_task.SetTagText("%faction%", Faction);
		}
	}
}
