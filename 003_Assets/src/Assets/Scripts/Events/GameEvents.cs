// Event payloads of EventManager that CustomEvents.cs does not hold.
using UnityEngine;

public class EndFight : CustomEvent
{
    public long winner;
    public int reason;
    public SceneManager.PvPPlayerInfo pvpUserInfo;
    public SceneManager.PvPPlayerInfo pvpRivalInfo;

    public EndFight()
    {
        type = EventManager.EventName.EndFight;
    }
}

public class RoomActivated : CustomEvent
{
    public RoomView room;
    public GameObject target;

    public RoomActivated()
    {
        type = EventManager.EventName.RoomActivated;
    }
}

public class RoomPreActivated : CustomEvent
{
    public RoomView room;

    public RoomPreActivated()
    {
        type = EventManager.EventName.RoomPreActivated;
    }
}

public class RoomDestroyed : CustomEvent
{
    public RoomView room;

    public RoomDestroyed()
    {
        type = EventManager.EventName.RoomDestroyed;
    }
}

public class RepairRoom : CustomEvent
{
    public RoomView rv;
    public int repairValue;

    public RepairRoom()
    {
        type = EventManager.EventName.RepairRoom;
    }
}

public class RepairSpecial : CustomEvent
{
    public long owner;
    public int repairValue;

    public RepairSpecial()
    {
        type = EventManager.EventName.RepairSpecial;
    }
}

public class ShieldEvent : CustomEvent
{
    public ShipView ship;
    public int ammount;

    public ShieldEvent()
    {
        type = EventManager.EventName.ShieldEvent;
    }
}

public class FlaresEvent : CustomEvent
{
    public ShipView ship;
    public int ammount;

    public FlaresEvent()
    {
        type = EventManager.EventName.FlaresEvent;
    }
}

public class HazardEvent : CustomEvent
{
    public SceneManager.HazardCommand command;
    public DefinitionNode hazard;

    public HazardEvent()
    {
        type = EventManager.EventName.HazardEvent;
    }
}

public class DroneCommand : CustomEvent
{
    public DroneView drone;
    public string command;

    public DroneCommand()
    {
        type = EventManager.EventName.DroneCommand;
    }
}

public class MissileCommand : CustomEvent
{
    public Missile missile;
    public ECommand command;

    public MissileCommand()
    {
        type = EventManager.EventName.MissileCommand;
    }

    public enum ECommand { START, DESTROY, INTERCEPTED, BLOCKED, MISSED }
}

public class ShipsCollision : CustomEvent
{
    public ShipView ship1;
    public ShipView ship2;

    public ShipsCollision()
    {
        type = EventManager.EventName.ShipsCollision;
    }
}

public class UIFadeEvent : CustomEvent
{
    public EAction action;
    public MonoBehaviour dispatcher;
    public bool showLoading;

    public UIFadeEvent()
    {
        type = EventManager.EventName.UIFadeEvent;
    }

    public enum EAction { StartOut, FinishOut }

    public void SetupStartOut(MonoBehaviour _dispatcher, bool _showLoading)
    {
        action = EAction.StartOut;
        dispatcher = _dispatcher;
        showLoading = _showLoading;
    }
}

public class UIButtonSceneEvent : CustomEvent
{
    public EAction action;
    public UIMonoBehaviour.EButtonSceneId buttonId;
    public EventDelegate.Callback onDone;
    public bool disableOtherButtons;

    public UIButtonSceneEvent()
    {
        type = EventManager.EventName.UIButtonSceneEvent;
    }

    public enum EAction { Teach, Unlock, SetActive, SetInactive, SetVisible, SetInvisible, SetVisibleAll, SetInvisibleAll }

    public void Setup(EAction _action, UIMonoBehaviour.EButtonSceneId _buttonId, EventDelegate.Callback _onDone = null, bool _disableOtherButtons = true)
    {
        action = _action;
        buttonId = _buttonId;
        onDone = _onDone;
        disableOtherButtons = _disableOtherButtons;
    }
}

public class TutorialEvent : CustomEvent
{
    public EAction action;
    public FlowManager.ETutorialType tutorialType;

    public TutorialEvent()
    {
        type = EventManager.EventName.TutorialEvent;
    }

    public enum EAction { Start, Finish }

    public void Setup(EAction _action, FlowManager.ETutorialType _tutorialType)
    {
        action = _action;
        tutorialType = _tutorialType;
    }
}

public class PopupEvent : CustomEvent
{
    public Popup popup;

    public PopupEvent()
    {
        type = EventManager.EventName.PopupOpen;
    }
}

public class SpeechClickOnOption : CustomEvent
{
    public int optionId;
    public GameObject optionsContainer;

    public SpeechClickOnOption()
    {
        type = EventManager.EventName.SpeechClickOnOption;
    }
}

public class SpeechExitSequence : CustomEvent
{
    public SpeechPlayer.OnPlaySequenceDone onPlaySequenceDone;

    public SpeechExitSequence()
    {
        type = EventManager.EventName.SpeechExitSequence;
    }
}

public class ShipSlotSelected : CustomEvent
{
    public ShipData ship;
    public bool setShipToUserData = true;
    public bool forceReload;

    public ShipSlotSelected()
    {
        type = EventManager.EventName.ShipSlotSelected;
    }
}

public class ShipSlotLoaded : CustomEvent
{
    public ShipView sv;

    public ShipSlotLoaded()
    {
        type = EventManager.EventName.ShipSlotLoaded;
    }
}

public class HangarUpgradeShip : CustomEvent
{
    public ShipData upgrade;

    public HangarUpgradeShip()
    {
        type = EventManager.EventName.HangarUpgradeShip;
    }
}

public class HangarShowUpgrade : CustomEvent
{
    public ShipData shipUpgrade;

    public HangarShowUpgrade()
    {
        type = EventManager.EventName.HangarShowUpgrade;
    }
}

public class MissionInLogClicked : CustomEvent
{
    public long id;
    public bool byUser;

    public MissionInLogClicked()
    {
        type = EventManager.EventName.MissionInLogClicked;
    }

    public void Setup(long _id, bool _byUser)
    {
        id = _id;
        byUser = _byUser;
    }
}

public class MissionCancel : CustomEvent
{
    public long id;
    public bool byUser;

    public MissionCancel()
    {
        type = EventManager.EventName.MissionCancel;
    }

    public void Setup(long _id, bool _byUser)
    {
        id = _id;
        byUser = _byUser;
    }
}

public class WorldMapClickOnNode : CustomEvent
{
    public string nodeSku;

    public WorldMapClickOnNode()
    {
        type = EventManager.EventName.WorldMapClickOnNode;
    }
}

public class WorldMapDoubleClickOnNode : CustomEvent
{
    public string nodeSku;

    public WorldMapDoubleClickOnNode()
    {
        type = EventManager.EventName.WorldMapDoubleClickOnNode;
    }
}

public class WorldMapGoToNode : CustomEvent
{
    public string nodeSku;

    public WorldMapGoToNode()
    {
        type = EventManager.EventName.WorldMapGoToNode;
    }
}

public class WorldMapGoToBattle : CustomEvent
{
    public string shipSku;
    public string aiSku;

    public WorldMapGoToBattle()
    {
        type = EventManager.EventName.WorldMapGoToBattle;
    }
}

public class PrepareEncounterEvent : CustomEvent
{
    public bool front;

    public PrepareEncounterEvent()
    {
        type = EventManager.EventName.PrepareEncounter;
    }
}

public class TravelerMovesBack : CustomEvent
{
    public float distance;

    public TravelerMovesBack()
    {
        type = EventManager.EventName.TravelerMovesBack;
    }
}

public class RoomsInventoryCategory : CustomEvent
{
    public RoomData.ERoomCategory selectedCategory;
    public bool flipped;

    public RoomsInventoryCategory()
    {
        type = EventManager.EventName.RoomsInventoryCategory;
    }
}

public class SpecialReplaced : CustomEvent
{
    public ShipView ship;
    public RoomModel room;

    public SpecialReplaced()
    {
        type = EventManager.EventName.SpecialReplaced;
    }
}

public class ChapterProgress : CustomEvent
{
    public string chapterSku;
    public int progress;

    public ChapterProgress()
    {
        type = EventManager.EventName.ChapterProgress;
    }

    public void Setup(string _chapterSku, int _progress)
    {
        chapterSku = _chapterSku;
        progress = _progress;
    }
}

public class UINoButton : CustomEvent
{
    public Vector3 screenPosition;

    public UINoButton()
    {
        type = EventManager.EventName.UINoButton;
    }
}

public class UICameraEvent : CustomEvent
{
    public UICamera UICamera;

    public UICameraEvent()
    {
        type = EventManager.EventName.UIRegisterCamera;
    }
}
