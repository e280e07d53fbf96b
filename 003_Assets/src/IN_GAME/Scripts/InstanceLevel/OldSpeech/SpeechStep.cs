/*
 * Speech bodies are the interactive parts a speech step can show. Each subclass names a prefab
 * under Resources Prefabs/Speech and copies its data onto the matching view in SetupView. Prefabs
 * load once per sku and are cached in a static dictionary shared by every body.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class SpeechBody
{
    public SpeechStep.EBody body;

    static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    string prefabSku;

    public SpeechBody(SpeechStep.EBody _body, string _prefabSku)
    {
        body = _body;
        prefabSku = _prefabSku;
    }

    static GameObject GetBodyViewPrefab(string _prefabSku)
    {
        GameObject ret = null;
        if (prefabs.ContainsKey(_prefabSku))
        {
            ret = prefabs[_prefabSku];
        }
        else
        {
            ret = Resources.Load("Prefabs/Speech/" + _prefabSku) as GameObject;
            // Added even when Resources.Load finds nothing, so a missing prefab is cached as null
            // and never retried.
            prefabs.Add(_prefabSku, ret);
        }

        return ret;
    }

    // Virtual methods
    public virtual void Clear()
    {
    }

    public GameObject GetBodyPrefab()
    {
        return GetBodyViewPrefab(prefabSku);
    }

    public abstract void SetupView(SpeechBodyView _view);

    protected void SetPrefabSku(string _value)
    {
        prefabSku = _value;
    }
}

public class SpeechBodyOptionsSet : SpeechBody
{
    public List<SpeechOption> options = null;

    public enum EBackBehaviour
    {
        None,
        Default,
        SelectNo
    }
    EBackBehaviour backBehaviour = EBackBehaviour.Default;

    public Transaction outcomeTransaction = null;

    public SpeechBodyOptionsSet(SpeechStep.EBody _body) : base(_body, "SpeechBodyOptionsSetView")
    {
    }

    public override void Clear()
    {
        base.Clear();
        // Drops the references to the option list and transaction passed to Setup.
        options = null;
        outcomeTransaction = null;
    }

    public void Setup(List<SpeechOption> _options, Transaction _outcomeTransaction, EBackBehaviour _backBehaviour)
    {
        options = _options;
        outcomeTransaction = _outcomeTransaction;
        backBehaviour = _backBehaviour;
    }

    public override void SetupView(SpeechBodyView _view)
    {
        // A view of any other type is ignored.
        SpeechBodyOptionsSetView view = _view as SpeechBodyOptionsSetView;
        if (view != null)
        {
            view.Setup(options, outcomeTransaction, backBehaviour);
        }
    }
}

public class SpeechBodyReward : SpeechBody
{
    Transaction transaction = null;
    bool showChapterInfo = false;

    public SpeechBodyReward(SpeechStep.EBody _body) : base(_body, "SpeechBodyRewardView")
	{
	}

    public void Setup (Transaction _transaction, bool _showChapterInfo)
	{
		transaction = _transaction;
        showChapterInfo = _showChapterInfo;
	}

	public override void SetupView (SpeechBodyView _view)
	{
        // ShowMissionReward gets the mission-complete label; any other body, such as
        // ShowMissionStepReward, gets the collect-reward label.
        string tidLabelButton = body == SpeechStep.EBody.ShowMissionReward ? "TID_BUTTON_NAME_MISSION_COMPLETE" : "TID_BUTTON_NAME_COLLECT_REWARD";
        (_view as SpeechBodyRewardView).Setup(transaction, tidLabelButton, showChapterInfo);
	}
}
