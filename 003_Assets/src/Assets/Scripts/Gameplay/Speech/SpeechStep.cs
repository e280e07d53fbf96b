/*
 * Describes one step of a scripted speech: the action to perform, the anchor it happens at, and an
 * optional character, text, wait time, body and sound. Every public Setup variant goes through the
 * private Setup, which calls Clear first, so a body left from an earlier use is cleared and
 * dropped before the new values are assigned. Body steps build their SpeechBodyOptionsSet or
 * SpeechBodyReward only after that reset. IsWaitingForInput and IsWaitingTime let a caller decide
 * how a Wait step ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechStep {
    public enum EAction {
        None,

        Enter,
        Talk,
        Wait,
        ShutUp,

        ShowBody,
        HideBody,

        Exit,

        ChangeCharacter
    }

    /// <summary>
    /// Different anchors a character can be positioned at.
    /// </summary>
    public enum EAnchor {
        Left,
        Right,
        Bottom,
        BottomLeft,
        BottomRight,
        TopLeft
    }

    public enum EBody {
        None,
        OptionsSet,
        ShowMissionReward,
		ShowMissionStepReward
    }

	public EAnchor anchor;
	public EAction action;
	public string character;
	public SSString text;
	public float timeToWait;
	private bool waitForInput;
	public SpeechBody body;
	public string sfx;
	
	public SpeechStep() {
		Clear();
	}
	
	/// <summary>
	/// Returns the step to an idle state. timeToWait goes to -1, which IsWaitingTime treats as no
	/// timed wait. anchor and waitForInput are not touched here; Setup assigns them right after.
	/// </summary>
	public void Clear() {
		character = null;
		text = null;
		timeToWait = -1;
		action = EAction.None;
		if(body != null) {
			body.Clear ();
			body = null;
		}
		sfx = null;
	}
	
	/// <summary>
	/// _timeToWait defaults to 0, so non-wait steps end up with 0 rather than the -1 left by Clear.
	/// Only SetupWait passes a wait flag or a -1.
	/// </summary>
	private void Setup(EAnchor _anchor, EAction _action, string _character = null, SSString _text = null, float _timeToWait = 0f, bool _waitForInput = false, SpeechBody _body = null, string _sfx = null) {
		Clear();
		
		anchor = _anchor;
		action = _action;
		character = _character;
		text = _text;
		timeToWait = _timeToWait;
		waitForInput = _waitForInput;
		body = _body;
		sfx = _sfx;
	}
	
	public void SetupEnter(EAnchor _anchor, string _character = null, SSString _text = null, string _sfx = null) {
		Setup(_anchor, EAction.Enter, _character, _text, 0f, false, null, _sfx);
	}
	
	public void SetupTalk(EAnchor _anchor, SSString _text, string _character = null) {
		Setup(_anchor, EAction.Talk, _character, _text);
	}
		
	public void SetupShutUp(EAnchor _anchor) {
		Setup(_anchor, EAction.ShutUp);
	}
	
	public void SetupBodyShowOptions(EAnchor _anchor, List<SpeechOption> _options, Transaction _outcomeTransaction, SpeechBodyOptionsSet.EBackBehaviour _backBehaviour) {
		// Setup leaves body null, so the options body is built and attached afterwards.
		Setup(_anchor, EAction.ShowBody);
		
		SpeechBodyOptionsSet r_body = new SpeechBodyOptionsSet(SpeechStep.EBody.OptionsSet);
		r_body.Setup(_options, _outcomeTransaction, _backBehaviour);
		
		body = r_body;
	}

    public void SetupBodyShowMissionReward(EAnchor _anchor, SpeechStep.EBody _body, Transaction _transaction, bool _showChapterInfo) {
		Setup(_anchor, EAction.ShowBody);

        // The caller's _body value becomes the kind the reward body is created with.
        SpeechBodyReward r_body = new SpeechBodyReward(_body);
        r_body.Setup(_transaction, _showChapterInfo);

		body = r_body;
	}
	
	public void SetupHideBody(EAnchor _anchor) {
		Setup(_anchor, EAction.HideBody);
	}
	
	/// <summary>
	/// Example: SetupWait(anchor) gives waitForInput true and timeToWait -1, so IsWaitingForInput
	/// is true and IsWaitingTime is false. SetupWait(anchor, false, 2f) gives the reverse.
	/// </summary>
	public void SetupWait(EAnchor _anchor, bool _waitForTap = true, float _timeToWait = -1) {
		Setup(_anchor, EAction.Wait, null, null, _timeToWait, _waitForTap);
	}
	
	public void SetupExit(EAnchor _anchor) {
		Setup(_anchor, EAction.Exit);
	}
	
	public void SetupChangeCharacter(EAnchor _anchor, string _character) {
		Setup(_anchor, EAction.ChangeCharacter, _character);
	}
	
	public bool IsWaitingForInput() {
		return action == EAction.Wait && waitForInput;
	}
	
	/// <summary>
	/// A wait time above -1 counts, so 0 also reports a timed wait.
	/// </summary>
	public bool IsWaitingTime() {
		return action == EAction.Wait && timeToWait > -1;
	}
}
