/*
 * A base player that runs a queue of SpeechStep objects one at a time. Each step plays on a
 * SpeechView leased from the required SpeechViewAnchors component, with one view per anchor.
 * Subclasses fill the queue with EnqueueSpeechStep and call PlaySequence, which starts the head
 * step on its anchor's view. The view reports back through OnSpeechStepDone. The head is then
 * dequeued and recycled into a static pool shared by all players, and the next step starts. An
 * emptied queue fires the stored callback. An Exit step also gives its anchor's view back.
 * Skipping, including on the SpeechExitSequence event, swaps the queue for Exit steps for the held
 * views.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SpeechViewAnchors))]
public abstract class SpeechPlayer : MonoBehaviour, EventListener
{
    public delegate void OnPlaySequenceDone();
    /// <summary>
    /// Holds one callback at a time, because SetOnPlaySequenceDone clears it before adding.
    /// </summary>
    protected event OnPlaySequenceDone onPlaySequenceDone;

    protected SpeechViewAnchors speechViewAnchors;

    public int depthBase = 0;
    private int panelDepth = 0;
    /// <summary>
    /// Depth given to each view when it is first fetched. SetupDepth copies depthBase in Awake, so
    /// depthBase must be set before then.
    /// </summary>
    protected int depthSpeechView = 0;

    protected abstract string GetSpeechViewSku();

    /// <summary>
    /// Recycled steps. The pool is static and so shared by every player; it is created on the first
    /// GetSpeechStep.
    /// </summary>
    static Queue<SpeechStep> speechStepsReady = null;
    /// <summary>
    /// The head is the step now playing; it stays queued until its view reports done.
    /// </summary>
    Queue<SpeechStep> speechStepSequence;

    /// <summary>
    /// Views this player currently holds, at most one per anchor.
    /// </summary>
    protected Dictionary<SpeechStep.EAnchor, SpeechView> speechViews;

    public SpeechPlayer()
    {
        // Both collections are still null at construction, so this only runs the
        // ExtendedClearSpeechStepSequence hook.
        Clear();
    }

    void Awake()
    {
        speechViewAnchors = GetComponent<SpeechViewAnchors>();
        SetupDepth();

        // panelDepth is applied to a view whenever an Enter step starts; without a UIPanel it is
        // 0.
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            panelDepth = panel.depth;
        }
        else
        {
            panelDepth = 0;
        }

        ExtendedAwake();
    }

    void OnDestroy()
    {
        // EventManager may already be gone during teardown, so the removal is guarded.
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequence, this);
        }

        ExtendedDestroy();
    }

    protected virtual void ExtendedDestroy()
    {
    }

    protected virtual void ExtendedAwake()
    {
        // Overrides must call base to keep listening for SpeechExitSequence.
        EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequence, this);
    }

    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {
        ProcessCustomEvent(_type, _ev);
    }

    protected virtual void ProcessCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {
        switch (_type)
        {
            case EventManager.EventName.SpeechExitSequence:
                SpeechExitSequence speechExitSequenceEvent = _ev as SpeechExitSequence;
                if (speechExitSequenceEvent != null
                && speechExitSequenceEvent.onPlaySequenceDone != null)
                {
                    // The event's callback, if any, replaces the stored one. The forced skip then
                    // queues exits even with no sequence running, and the callback fires after
                    // those exits finish. With no held views nothing is queued and the callback is
                    // not called.
                    SetOnPlaySequenceDone(speechExitSequenceEvent.onPlaySequenceDone);
                }
                SkipSequence(true, true);
                break;
        }
    }

    protected virtual void SetupDepth()
    {
        depthSpeechView = depthBase;
    }

    public void Clear()
    {
        ClearSpeechStepSequence();
        ClearSpeechViews();
    }

    protected bool IsActive()
    {
        GameObject go = gameObject;
        return go != null && go.activeSelf;
    }

    /// <summary>
    /// An unforced skip acts only while steps are queued. With _playExit, the held views get Exit
    /// steps; without it, they are returned at once and no callback runs.
    /// </summary>
    protected virtual void SkipSequence(bool _playExit = false, bool _forced = false)
    {
        if (!IsSequenceDone() || _forced)
        {
            ClearSpeechStepSequence();

            if (speechViews != null)
            {
                if (_playExit)
                {
                    foreach (KeyValuePair<SpeechStep.EAnchor, SpeechView> item in speechViews)
                    {
                        SpeechView speechView = item.Value;
                        if (speechView != null)
                        {
                            SpeechStep.EAnchor anchor = item.Key;
                            SpeechStep exitStep = GetSpeechStep();
                            exitStep.SetupExit(anchor);
                            EnqueueSpeechStep(exitStep);
                        }
                    }

                    // The stored callback survives this call because the argument is read before
                    // SetOnPlaySequenceDone clears the field.
                    PlaySequence(onPlaySequenceDone);
                }
                else
                {
                    ClearSpeechViews();
                }
            }
        }
    }

    void SetOnPlaySequenceDone(OnPlaySequenceDone _onPlaySequenceDone = null)
    {
        // Clearing first drops the callback of any interrupted sequence.
        onPlaySequenceDone = null;
        onPlaySequenceDone += _onPlaySequenceDone;
    }

    protected void PlaySequence(OnPlaySequenceDone _onPlaySequenceDone = null)
    {
        SetOnPlaySequenceDone(_onPlaySequenceDone);
        // Starts the head step without dequeuing it; an empty queue leaves everything idle and the
        // callback uncalled.
        DoSpeechStepDone(false);
    }

    public static SpeechStep GetSpeechStep()
    {
        if (speechStepsReady == null)
        {
            speechStepsReady = new Queue<SpeechStep>();
        }

        SpeechStep ret;
        if (speechStepsReady.Count > 0)
        {
            ret = speechStepsReady.Dequeue();
        }
        else
        {
            ret = new SpeechStep();
        }

        return ret;
    }

    protected static void ReturnSpeechStep(SpeechStep _value)
    {
        if (speechStepsReady != null)
        {
            // Contains is a linear scan. It stops a step being pooled twice, which would hand one
            // object to two sequences.
            if (!speechStepsReady.Contains(_value))
            {
                _value.Clear();
                speechStepsReady.Enqueue(_value);
            }
        }
    }

    protected void ClearSpeechStepSequence()
    {
        if (speechStepSequence != null)
        {
            while (speechStepSequence.Count > 0)
            {
                SpeechStep step = speechStepSequence.Dequeue();
                ReturnSpeechStep(step);
            }
        }

        ExtendedClearSpeechStepSequence();
    }

    protected virtual void ExtendedClearSpeechStepSequence()
    {
    }

    public void EnqueueSpeechStep(SpeechStep _step)
    {
        if (speechStepSequence == null)
        {
            speechStepSequence = new Queue<SpeechStep>();
        }

        speechStepSequence.Enqueue(_step);
    }

    protected bool IsSequenceDone()
    {
        // True both for a queue never created and for an emptied one.
        return speechStepSequence == null || speechStepSequence.Count == 0;
    }

    public void OnSpeechStepDone()
    {
        DoSpeechStepDone(true);
    }

    /// <summary>
    /// With _dequeue false (from PlaySequence) this restarts at the current head; with true (a view
    /// finished) it first retires the head. For example, with Enter, Talk, Exit queued,
    /// PlaySequence sets up Enter and each done call removes one step. After Exit its view is
    /// returned, and the empty queue calls OnSequenceDone.
    /// </summary>
    void DoSpeechStepDone(bool _dequeue)
    {
        if (speechStepSequence != null && speechStepSequence.Count > 0)
        {
            SpeechStep step;
            SpeechStep.EAnchor stepAnchor;

            if (_dequeue)
            {
                step = speechStepSequence.Dequeue();

                OnEndStep(step);

                if (step.action == SpeechStep.EAction.Exit)
                {
                    stepAnchor = step.anchor;
                    // The view is released before the next step starts, so a later Enter on the
                    // same anchor fetches a fresh view.
                    ReturnSpeechView(stepAnchor);
                }

                // Recycled only after OnEndStep and the action check have read the step, because
                // ReturnSpeechStep clears it.
                ReturnSpeechStep(step);
            }

            if (IsSequenceDone())
            {
                OnSequenceDone();
            }
            else
            {
                step = GetCurrentStep();
                stepAnchor = step.anchor;

                OnStartStep(step);

                SpeechView speechView = GetSpeechView(stepAnchor);
                // The view calls OnSpeechStepDone when it finishes, which drives the next round of
                // this method.
                speechView.SetupStep(step, OnSpeechStepDone);

                if (step.action == SpeechStep.EAction.Enter)
                {
                    // Panel depth is applied only on Enter steps.
                    speechView.SetPanelDepth(panelDepth);
                }
            }
        }
    }

    public SpeechStep GetCurrentStep()
    {
        return speechStepSequence != null && speechStepSequence.Count > 0 ? speechStepSequence.Peek() : null;
    }

    protected virtual void OnStartStep(SpeechStep _step)
    {
    }

    protected virtual void OnEndStep(SpeechStep _step)
    {
    }

    protected virtual void OnSequenceDone()
    {
        if (onPlaySequenceDone != null)
        {
            onPlaySequenceDone();
        }
    }

    public virtual void OnTap()
    {
        SpeechStep step = GetCurrentStep();
        bool checkOnWaitForInput = true;

        // A tap while the view is talking only skips the text animation. A later tap advances a
        // step that waits for input.
        SpeechView speechView = GetCurrentSpeechView();
        if (speechView != null)
        {
            if (speechView.IsTalking())
            {
                speechView.SkipTalking();
                checkOnWaitForInput = false;
            }
            else if (speechView.IsShowingBody())
            {
                ExtendedOnTap();
            }
        }

        if (checkOnWaitForInput && step != null && step.IsWaitingForInput())
        {
            OnSpeechStepDone();
        }
    }

    protected virtual void ExtendedOnTap()
    {
    }

    void ClearSpeechViews()
    {
        if (speechViews != null)
        {
            SpeechView speechView;
            foreach (KeyValuePair<SpeechStep.EAnchor, SpeechView> item in speechViews)
            {
                speechView = item.Value;
                speechViewAnchors.ReturnSpeechView(speechView);
            }

            speechViews.Clear();
        }
    }

    protected SpeechView GetSpeechView(SpeechStep.EAnchor _anchor)
    {
        SpeechView ret = null;

        if (speechViews == null)
        {
            speechViews = new Dictionary<SpeechStep.EAnchor, SpeechView>();
        }

        if (speechViews.ContainsKey(_anchor))
        {
            ret = speechViews[_anchor];
        }
        else
        {
            string speechViewSku = GetSpeechViewSku();
            if (speechViewSku != null)
            {
                ret = speechViewAnchors.GetSpeechView(speechViewSku, _anchor);
                // New views get depthSpeechView and are cached, so later steps on this anchor
                // reuse them until an Exit or a clear returns them.
                ret.SetDepth(depthSpeechView);
                speechViews.Add(_anchor, ret);
            }
        }

        return ret;
    }

    protected SpeechView GetCurrentSpeechView()
    {
        SpeechView ret = null;
        SpeechStep step = GetCurrentStep();
        if (step != null)
        {
            ret = GetSpeechView(step.anchor);
        }

        return ret;
    }

    void ReturnSpeechView(SpeechStep.EAnchor _anchor)
    {
        if (speechViews != null && speechViews.ContainsKey(_anchor))
        {
            SpeechView speechView = speechViews[_anchor];

            speechViewAnchors.ReturnSpeechView(speechView);
            speechViews.Remove(_anchor);
        }
    }
}
