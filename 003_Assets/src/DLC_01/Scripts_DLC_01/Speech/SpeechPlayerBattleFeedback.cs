/*
 * Shows one line of battle text by building a short step sequence and handing it to PlaySequence.
 * The sequence is an Enter or ShutUp step, then Talk and Wait steps, and an Exit step when the
 * time is finite. The type field chooses both the screen anchor in GetAnchor and the view prefab
 * in GetSpeechViewSku. It therefore has to be set before a view is first fetched for an anchor.
 * When Play interrupts a running sequence, a Feedback player queues exits for its shown views
 * ahead of the new text. A Tutorial player drops the queue instead.
 */
using UnityEngine;

public class SpeechPlayerBattleFeedback : SpeechPlayer
{
    public enum EType
    {
        Feedback,
        Tutorial
    }

    /// <summary>
    /// Tutorial maps to the TopLeft anchor and the TV character view; Feedback maps to BottomLeft
    /// and the text-only view.
    /// </summary>
    public EType type = EType.Tutorial;

    public SpeechPlayerBattleFeedback()
    {   
    }

    public void Play(SSString _text, float _timeShowingText = -1, OnPlaySequenceDone _onPlaySequenceDone = null)
    {        
        // While the GameObject is inactive nothing is queued, and the callback is never called.
        if (IsActive())            
        {
            // We control the anchor depending on the player type
            SpeechStep.EAnchor anchor = GetAnchor();
            SpeechStep.EAction action = SpeechStep.EAction.Enter;

            // With an empty queue the new text simply enters; only a running sequence is
            // interrupted.
            if (!IsSequenceDone())
            {
                if (type == EType.Feedback)
                {
                    SkipSequence(true);
                }
                else
                {
                    // GetCurrentSpeechView reads the head of the queue, so it must run before
                    // ClearSpeechStepSequence empties it.
                    SpeechView currentSpeechView = GetCurrentSpeechView();
                    if (currentSpeechView != null && currentSpeechView.CanShutUp())
                    {
                        // The view already on screen is reused: a ShutUp step replaces the Enter,
                        // and the Talk follows it.
                        action = SpeechStep.EAction.ShutUp;
                    }

                    ClearSpeechStepSequence();
                }
            }

            switch(action)
            {
                case SpeechStep.EAction.Enter:
                {
                    SpeechStep enterStep = GetSpeechStep();
                    // Enters with a fixed character sku, passing the text here as well as to the
                    // Talk step below.
                    enterStep.SetupEnter(anchor, "npc_mm_crew_tamiko", _text, null);
                    EnqueueSpeechStep(enterStep);
                }
                break;

                case SpeechStep.EAction.ShutUp:
                {
                    {
                        SpeechStep shutUpStep = GetSpeechStep();
                        shutUpStep.SetupShutUp(anchor);
                        EnqueueSpeechStep(shutUpStep);
                    }
                }
                break;
            }


            {
                SpeechStep talkStep = GetSpeechStep();
                talkStep.SetupTalk(anchor, _text);
                EnqueueSpeechStep(talkStep);
            }

            {
                // Wait time
                SpeechStep waitStep = GetSpeechStep();
                // A negative time means stay until dismissed. For example, Play(text) waits
                // int.MaxValue with no Exit, while Play(text, 5) waits 5 and then exits.
                if (_timeShowingText < 0)
                {
                    _timeShowingText = int.MaxValue;
                }
                waitStep.SetupWait(anchor, false, _timeShowingText);
                EnqueueSpeechStep(waitStep);
            }

            // Only a finite wait gets an Exit step; an endless one stays up until Exit or another
            // skip removes it.
            if (_timeShowingText < int.MaxValue)
            {
                SpeechStep exitStep = GetSpeechStep();
                exitStep.SetupExit(anchor);
                EnqueueSpeechStep(exitStep);
            }

            PlaySequence(_onPlaySequenceDone);
        }
    }

    public void Exit()
    {
        // The skip is not forced, so this does nothing once the queue is empty; otherwise every
        // held view gets an Exit step.
        SkipSequence(true);
    }

    SpeechStep.EAnchor GetAnchor()
    {
        SpeechStep.EAnchor anchor = SpeechStep.EAnchor.BottomLeft;

        switch (type)
        {
            case EType.Tutorial:
            {
                anchor = SpeechStep.EAnchor.TopLeft;
            }
            break;
        }

        return anchor;
    }

    protected override string GetSpeechViewSku()
    {
        string ret = "SpeechViewOnlyText";
        switch (type)
        {
            case EType.Tutorial:
            {
                ret = "SpeechViewCharacterTvOnLeft";
            }
            break;
        }

        return ret;
    }
}
