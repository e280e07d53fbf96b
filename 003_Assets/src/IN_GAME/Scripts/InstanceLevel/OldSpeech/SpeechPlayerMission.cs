/*
 * A mission speech player. Play turns a SpeechTask into steps on the BottomLeft anchor. The step
 * hooks keep the on-screen flags, the curtain, the tap collider and the raycast detector in line
 * with those steps. A task from the same character, or from one with the same non-empty context,
 * continues in the open view. A different context first forces the old character out. When a
 * sequence ends with the view still up, Update counts five frames and then forces an exit, unless
 * another Play resets the counter. SpeechAdvanceStep events advance the queue as a finished step
 * would.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechPlayerMission : SpeechPlayer
{
    public GameObject raycastDetector;
    public GameObject tapCollider;

    /// <summary>
    /// The character shown now. It is nulled by an Exit step or a cleared queue, which makes the
    /// next Play enter afresh.
    /// </summary>
    string currentCharacterSku = null;

    /// <summary>
    /// Set while Play pushes an old character out. It keeps OnEndStep from tearing down the screen
    /// and swallows one OnSequenceDone.
    /// </summary>
    bool exitForced = false;
    bool onScreen = false;
    bool isExiting = false;

    /// <summary>
    /// Frames left until an automatic exit; -1 means disarmed.
    /// </summary>
    int ticksToAutomaticExit = -1;

    public enum ECurtainType
    {
        None,

        BlurFrom3D,
        BlurFade
    }

    /// <summary>
    /// Used until a task supplies its own curtain type; HideCurtain also reads it.
    /// </summary>
    ECurtainType curtainType = ECurtainType.BlurFrom3D;

    protected override void ExtendedAwake()
    {
        base.ExtendedAwake();

        HideCurtain();

		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechAdvanceStep, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechClickOnOption, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechAdvanceStep, this);
    }

    protected override void ExtendedDestroy ()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechAdvanceStep, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechClickOnOption, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechAdvanceStep, this);
        }
    }

    protected override void ExtendedClearSpeechStepSequence()
    {
        currentCharacterSku = null;
    }

    protected override void SetupDepth()
    {
        base.SetupDepth();
        int depth = depthBase;

        depthSpeechView = depth;
    }

    public float GetMinZ()
    {
        float minZ = 0.0f;
        if (raycastDetector != null)
        {
            // The local z that Play sets from its _depth argument; 0 when there is no detector.
            minZ = raycastDetector.transform.localPosition.z;
        }

        return minZ;
    }

    protected override void OnStartStep(SpeechStep _step)
    {
		// An Enter step resets the whole on-screen state and cancels any pending automatic exit.
		if (_step.action == SpeechStep.EAction.Enter)
		{
	        ShowCurtain();
	        isExiting = false;
	        ticksToAutomaticExit = -1;
	        onScreen = true;
	        exitForced = false;
		}
		else if (_step.action == SpeechStep.EAction.Exit)
        {
	        currentCharacterSku = null;
	        ticksToAutomaticExit = -1;
	        
	        // Only a normal exit sets isExiting, which keeps OnSequenceDone from arming the
	        // automatic exit.
	        if (!exitForced)
	        {
	        	isExiting = true;
	        }
        }

        // The tap collider is active only for steps that carry no body.
        EnableTapCollider(_step.body == null);
    }

    protected override void OnEndStep(SpeechStep _step)
    {
        // Only a normal exit tears the screen down. During a forced exit the new character's steps
        // follow, so the curtain and detector stay up and SpeechExitSequenceDone is not sent.
        if (_step.action == SpeechStep.EAction.Exit && !exitForced)
        {
            onScreen = false;
            HideCurtain();
            EnableTapCollider(false);

            if (raycastDetector != null)
            {
                raycastDetector.SetActive(false);
            }

            EventManager.Instance.DispatchEvent(EventManager.EventName.SpeechExitSequenceDone);
        }
    }

    public void Play(SpeechTask _speechTask, OnPlaySequenceDone _onPlaySequenceDone = null, float _depth = 0.0f, int panelDepth = 5) 
    {
        // The detector is moved and enabled on every call, even when the object is inactive and
        // nothing gets queued.
        if (raycastDetector != null)
        {
            Transform tr = raycastDetector.transform;
            Vector3 localPos = tr.localPosition;
            localPos.z = _depth;
            tr.localPosition = localPos;

            raycastDetector.SetActive(true);
        }

        // Updating depth of the anchors for Npcs arriving at the Tavern
        // Works only if the speech anchors have a scale greater than 0 on allocNpcsMultipleSpeeches for some reason...
        if (speechViewAnchors != null)
        {
            speechViewAnchors.SetSpeechZ(_depth);
            speechViewAnchors.SetDepthPanel(panelDepth);
        }

        if (IsActive())
        {
            ticksToAutomaticExit = -1;

            SpeechStep.EBody speechBody = _speechTask.SpeechBody;
            // Captured now, because both branches below reset currentCharacterSku through
            // ExtendedClearSpeechStepSequence.
            string previousCharacterSku = currentCharacterSku;
            string newCharacterSku = _speechTask.CharacterSku;
            string oldCharacterContext = null;
            string newCharacterContext = null;
            DefinitionNode characterDef = null;
            if (!string.IsNullOrEmpty(currentCharacterSku))
            {
                characterDef = DefinitionsManager.Instance.GetDefinitionFromCategory("characters", currentCharacterSku);
                oldCharacterContext = RulesManager.Instance.GetCharacterContext(characterDef);
            }
            if (!string.IsNullOrEmpty(newCharacterSku))
            {
                characterDef = DefinitionsManager.Instance.GetDefinitionFromCategory("characters", newCharacterSku);                
                newCharacterContext = RulesManager.Instance.GetCharacterContext(characterDef);
            }

            // Contexts match only when they are equal and non-empty; two null contexts do not
            // count.
            bool sameContext = oldCharacterContext == newCharacterContext && !string.IsNullOrEmpty(oldCharacterContext);

            // A switch to a character with another context queues the old character's exits first,
            // and this call's steps follow them. Otherwise, including when nothing is shown, the
            // pending callback fires now and the old queue is dropped.
            if (currentCharacterSku != null && newCharacterSku != currentCharacterSku && !sameContext)
            {
                exitForced = true;
                ticksToAutomaticExit = -1;
                SkipSequence(true, true);
            }
            else
            {
                base.OnSequenceDone();
                ClearSpeechStepSequence();
            }

            curtainType = _speechTask.CurtainType;
            ShowCurtain();

            // Mandatory for now
            SpeechStep.EAnchor anchor = SpeechStep.EAnchor.BottomLeft;

            SpeechStep step = null;

            // For example, A then A gives HideBody, A then B with a shared context gives
            // ChangeCharacter, and null then B gives Enter.
            if (previousCharacterSku != newCharacterSku)
            {
                // Characters has changed
                if (sameContext)
                {
                    step = GetSpeechStep();
                    step.SetupChangeCharacter(anchor, newCharacterSku);
                    EnqueueSpeechStep (step);
                }
                else
                {
                    step = GetSpeechStep();
                    step.SetupEnter(anchor, newCharacterSku, null, _speechTask.SfxToPlay);
                    EnqueueSpeechStep(step);
                }
            }
            else
            {
                step = GetSpeechStep();
                step.SetupHideBody(anchor);
                EnqueueSpeechStep(step);
            }

            List<SSString> descriptions = _speechTask.Descriptions;
            if (descriptions != null)
            {
                int numDescs = descriptions.Count;
                for(int i = 0; i < numDescs; ++i)
                {
                    // Each description after the first is preceded by a Wait step. For example,
                    // three descriptions give Talk, Wait, Talk, Wait, Talk.
                    if (i > 0)
                    {
                        step = GetSpeechStep();
                        step.SetupWait(anchor, true, -1);
                        EnqueueSpeechStep(step);
                    }

                    {
                        step = GetSpeechStep();
                        step.SetupTalk(anchor, descriptions[i]);
                        EnqueueSpeechStep(step);
                    }
                }
            }
            
            
            {
                // Only these bodies add steps; a reward body is followed by a HideBody step.
                switch(speechBody)
                {
                    case SpeechStep.EBody.OptionsSet:
                    {
                        step = GetSpeechStep();
                        step.SetupBodyShowOptions(anchor, _speechTask.Options, _speechTask.OutcomeTransaction, _speechTask.BackBehaviour);
                        EnqueueSpeechStep(step);
                    }
                    break;

                    case SpeechStep.EBody.ShowMissionReward:
                    case SpeechStep.EBody.ShowMissionStepReward:
                    {
                        step = GetSpeechStep();
                        step.SetupBodyShowMissionReward(anchor, speechBody, _speechTask.OutcomeTransaction, _speechTask.ShowChapterInfo);
                        EnqueueSpeechStep(step);

                        step = GetSpeechStep();
                        step.SetupHideBody(anchor);
                        EnqueueSpeechStep(step);
                    }
                    break;
                }
            }

            if (!IsSequenceDone())
            {
            	PlaySequence(_onPlaySequenceDone);
            }
            // Recorded last, after the clears above have reset it.
            currentCharacterSku = newCharacterSku;
        }
    }

    protected override void OnSequenceDone ()
    {
		// While exitForced is set, one completion is swallowed: the flag clears and neither the
		// callback nor the automatic exit runs.
		if (exitForced)
		{
			exitForced = false;
			return;
		}

        base.OnSequenceDone ();

	    // If the view is still up and no normal exit is under way, the automatic exit is armed.
	    // For example, a sequence that ends on its body leaves the character shown, and an exit
	    // follows after 5 Updates unless Play runs again.
	    if (onScreen && !isExiting && !exitForced && IsSequenceDone())
	    {
	    	// A speech is about to take place but may be delayed from a task
	    	ticksToAutomaticExit = 5;
	    }
    }

    protected override string GetSpeechViewSku()
    {
        return "SpeechViewCharacterOnLeft";
    }

    protected override void ProcessCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {
        base.ProcessCustomEvent(_type, _ev);

        switch (_type)
        {
            case EventManager.EventName.SpeechAdvanceStep:
            {
                OnSpeechStepDone();
            }
            break;
        }
    }

    void Update()
    {
        if (ticksToAutomaticExit > -1)
        {
            // Counts down one per frame; at 0 the counter is disarmed and every held view is
            // forced out.
            ticksToAutomaticExit--;
            if (ticksToAutomaticExit <= 0)
            {
                ticksToAutomaticExit = -1;
                SkipSequence(true, true);
            }
        }
    }

    void ShowCurtain()
    {
        // None dispatches nothing.
        switch(curtainType)
        {
            case ECurtainType.BlurFrom3D:
            {
                EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowBlurFrom3DCurtain);
            }
            break;

            case ECurtainType.BlurFade:
            {
                EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowBlurFadeCurtain);
            }
            break;
        }
    }

    void HideCurtain()
    {
        // Uses the current curtainType, so it hides the curtain of the last task shown.
        switch (curtainType)
        {
            case ECurtainType.BlurFrom3D:
            {
                EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideBlurFrom3DCurtain);
            }
            break;

            case ECurtainType.BlurFade:
            {
                EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideBlurFadeCurtain);
            }
            break;
        }
    }

    void EnableTapCollider(bool _enable)
    {
        if (tapCollider != null)
        {
            tapCollider.SetActive(_enable);
        }
    }

    protected override void ExtendedOnTap()
    {
        // Reached only while the current view shows its body; every held view gets the tap.
        if (speechViews != null)
        {
            foreach (KeyValuePair<SpeechStep.EAnchor, SpeechView> item in speechViews)
            {
                SpeechView speechView = item.Value;
                if (speechView != null)
                {
                    speechView.OnTap();
                }
            }
        }
    }

    public void OnBack()
    {
        // The back press goes to each held view; this player does nothing else with it.
        if (speechViews != null)
        {
            foreach (KeyValuePair<SpeechStep.EAnchor, SpeechView> item in speechViews)
            {
                SpeechView speechView = item.Value;
                if (speechView != null)
                {
                    speechView.OnBack();
                }
            }
        }
    }
}
