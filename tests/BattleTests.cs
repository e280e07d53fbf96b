using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Battles: PvE through OfflineAuthorizationService and the ship/room models, the battle rules.
public class BattleTests
{
    // The scene's side of the battle: what the authorization service answers.
    public class Fight : SceneManager
    {
        /// <summary>
        /// long.MinValue marks "no winner yet"; it cannot clash with ENEMY (-1) or with a user id.
        /// </summary>
        public long Winner = long.MinValue;
        public int Reason = -1;
        public readonly List<ErrorCode> Errors = new List<ErrorCode>();
        public int Stunned;
        public readonly List<long> Shooters = new List<long>();

        public override void ActivateSomething(long who, int what, DeltaState _deltaState)
        {
            // Stunned rooms are summed across every user's delta and kept from call to call, so
            // tests can only check that some stun happened.
            foreach (UserDelta d in _deltaState.usersDelta.Values) Stunned += d.stunned.Count;
        }
        public override void DelayedAction(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, GameMessage.Delayed.DelayedOrigin origin)
        {
            // Only first shots are recorded, so a side appears here once per weapon activation
            // that actually fired.
            if (origin == GameMessage.Delayed.DelayedOrigin.FIRST_SHOT) Shooters.Add(who);
        }
        /// <summary>
        /// Errors are kept in arrival order; tests compare the whole list.
        /// </summary>
        public override void ActivateSomethingOnError(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, ErrorCode error) { Errors.Add(error); }
        public override void EndFight(long winnerID, int reason, PvPPlayerInfo pvpUserInfo = null, PvPPlayerInfo pvpRivalInfo = null)
        {
            // Only the first end is kept, so later EndFight calls cannot overwrite the winner or
            // the reason.
            if (Winner != long.MinValue) return;
            Winner = winnerID;
            Reason = reason;
        }
    }

    /// <summary>
    /// FightToTheEnd also picks its targets by this owner id, so the scene's enemy rooms must carry
    /// it too.
    /// </summary>
    const long ENEMY = -1;
    /// <summary>
    /// Set by PvE once the user has landed; static so the helpers can read it.
    /// </summary>
    static long me;

    // A ship's models as ShipData.SetupRoom wires them: one RoomModel per room of the data, owned by the ship.
    static ShipModel Ship(ShipData _data, long _owner)
    {
        ShipModel m = new ShipModel(_data);
        m.owner = _owner;
        for (int i = 0; i < _data.rooms.Count; i++)
        {
            RoomModel r = new RoomModel(_data.rooms[i]);
            r.parentShip = m;
            r.owner = _owner;
            // The room id equals the room's index in the data, so rooms are addressed by index,
            // with room 0 being the special one.
            r.roomId = i;
            m.rooms.Add(r);
        }
        return m;
    }

    static int Room(ShipModel _ship, RoomData.ERoomType _type)
    {
        // Special rooms are skipped; this gives the first match, or -1 when the ship has no such
        // room.
        return _ship.rooms.FindIndex(r => r.roomData.type == _type && !r.IsSpecial());
    }

    // Offline (PvE) battle of the landed player's ship against the enemy ship of the rules.
    static OfflineAuthorizationService PvE(out Fight _fight, out ShipModel _mine, out ShipModel _enemy)
    {
        GameRun.Start(false);
        // The user id is only known after landing, so it is read after this wait.
        Assert.True(GameRun.TickUntil(() => GameRun.Landed), "the user did not land");
        me = InstanceManager.RequestNetwork.i_uid;
        _fight = new GameObject("fight").AddComponent<Fight>();
        ShipData enemyData = ShipData.GetShipDataBySku("enemy_001");
        _mine = Ship(InstanceManager.MyUserData.currentShip, me);
        _enemy = Ship(enemyData, ENEMY);
        OfflineAuthorizationService auth = new OfflineAuthorizationService();
        auth.SetSceneManager(_fight);
        auth.StartService();
        // Both sides must be configured before SceneReady starts the battle.
        auth.ComunicateConfiguration(me, _mine);
        auth.ComunicateConfiguration(ENEMY, _enemy);
        auth.SceneReady();
        return auth;
    }

    [Fact]
    public void RulesInvalidTargetStunRoomDestroyed()
    {
        Fight fight; ShipModel mine, enemy;
        OfflineAuthorizationService auth = PvE(out fight, out mine, out enemy);
        int weapon = Room(mine, RoomData.ERoomType.WEAPON);
        // A weapon aimed at a drone the enemy has not launched is refused.
        auth.ActivateRoomOn(me, weapon, ENEMY, enemy.rooms.Count + 5);
        Assert.Equal(new[] { SceneManager.ErrorCode.INVALID_TARGET }, fight.Errors);
        // The special strike stuns the enemy's rooms: its weapon, fired now, is shut down before its first shot.
        auth.ActivateRoom(me, 0);
        Assert.True(fight.Stunned > 0);
        auth.ActivateRoomOn(ENEMY, Room(enemy, RoomData.ERoomType.WEAPON), me, weapon);
        // 50 steps of 0.1 s simulate 5 s: enough for a first shot had the weapon not been stunned.
        for (int i = 0; i < 50; i++) auth.Update(0.1f);
        Assert.DoesNotContain(ENEMY, fight.Shooters);
        Assert.Equal(long.MinValue, fight.Winner);
        // Every room of the enemy destroyed: the player wins.
        for (int i = 1; i < enemy.rooms.Count; i++) auth.CheatDestroyRoom(ENEMY, i, null);
        // One update is needed for the destruction to be judged and the win reported.
        auth.Update(0.1f);
        Assert.Equal(me, fight.Winner);
        Assert.Equal((int)HornGameEventType.KILL, fight.Reason);
    }

    [Fact]
    public void RoomIsReadyOnlyWithEnergyUnstunnedAndStanding()
    {
        Fight fight; ShipModel mine, enemy;
        PvE(out fight, out mine, out enemy);
        RoomModel weapon = mine.rooms[Room(mine, RoomData.ERoomType.WEAPON)];
        Assert.False(mine.IsRoomReady(weapon));
        // This advances exactly the time needed to fill the weapon's cost: a cost of 6 at 2 per
        // second advances 3 s.
        mine.AdvanceTime(weapon.cost / mine.energyRenegerationRate, enemy);
        Assert.True(mine.IsRoomReady(weapon));
        weapon.SetStun(1);
        Assert.False(mine.IsRoomReady(weapon));
        // The stun is cleared first, so the last check fails only because the room is destroyed.
        weapon.ResetStun();
        weapon.Damage(weapon.currentHP);
        Assert.False(mine.IsRoomReady(weapon));
    }

    [Fact]
    public void RetreatGivesTheBattleToTheEnemy()
    {
        Fight fight; ShipModel mine, enemy;
        OfflineAuthorizationService auth = PvE(out fight, out mine, out enemy);
        // A retreat ends the fight at once, with no Update call.
        auth.Retreat(me);
        Assert.Equal(ENEMY, fight.Winner);
        Assert.Equal((int)HornGameEventType.RETREAT, fight.Reason);
    }

    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    [Fact]
    public void SceneBattleIsRetreatedFromThroughThePauseMenusSurrender()
    {
        // In a jump battle the HUD shows the pause button; its menu's surrender asks for a confirmation, whose yes ends the battle: the ship is
        // towed to the latest hangar, the city.
        SailIntoTheMissionsBattle(5);
        PvPFightManager fight = null;
        // The predicate assigns fight, so it is set once the wait succeeds; 600 ticks at most.
        Assert.True(GameRun.TickUntil(() => (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.FIGHT, 600), "no fight");
        Assert.True(fight.GetHud().pauseBtn.activeInHierarchy, "no pause button");
        fight.GetHud().OnPauseBtnClicked();
        SettingsUI pause = null;
        Assert.True(GameRun.TickUntil(() => (pause = Object.FindObjectOfType<SettingsUI>()) != null && pause.surrenderButton.activeInHierarchy, 300), "no surrender button");
        pause.OnSurrender();
        PopupMessage confirm = null;
        // Inactive popups are skipped; the first active one is taken as the confirmation.
        Assert.True(GameRun.TickUntil(() => (confirm = Object.FindObjectsOfType<PopupMessage>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null, 300), "no retreat confirmation");
        HangarTests.Click(confirm, "OnYes");
        Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<CityUI>() != null, 600), "the city was not entered");
        // The fight object captured earlier is still read after the city loads.
        Assert.Equal(PvPFightManager.EFightState.END, fight.state);
    }

    // A battle in the world map scene: the ship sails from the tavern's map and the jump's battle event brings the enemy;
    // the scene's PvPFightManager fights it through frames with the AI opponent, the player's commands (ShipControl) and the HUD, to the end's popups.
    // With _tutorialSteps, the battle tutorials before the _played-th are played, and the player waits, tapping nothing, at the tutorial's steps _waitAt.
    internal static PvPFightManager SceneBattle(bool _fire, out string _log, List<int> _tutorialSteps = null, int _played = 0, int[] _waitAt = null)
    {
        // A count of 4 marks the four tutorial types from BattleEnergyAndShoot onward as played.
        SailIntoTheMissionsBattle(_tutorialSteps == null ? 4 : _played);
        return FightToTheEnd(_fire, out _log, _tutorialSteps, _waitAt);
    }

    // A player who has played the first _played battle tutorials starts again in the town's tavern, the first main mission accepted and presented
    // (running), the ship upgraded a level above the enemy's (or _ship; its rooms those of its default distribution, the enemy's layout); the ship
    // sails from the tavern's map on the mission, whose last jump (town to city) is a battle, and answers the captain's presentation of it.
    internal static void SailIntoTheMissionsBattle(int _played, string _ship = "ship_fighter_2", string _serverResources = null)
    {
        // Tutorials are named by enum arithmetic from BattleEnergyAndShoot, so the order of
        // FlowManager.ETutorialType decides which ones count as played.
        HangarTests.ReturningPlayer(true, _serverResources, Enumerable.Range(0, _played).Select(i => (FlowManager.ETutorialType.BattleEnergyAndShoot + i).ToString()), (user, flags) =>
        {
            user["ships"][0]["sku"] = _ship;
            user["missions"] = JsonNode.Parse("{\"mainMission\":{\"sku\":\"mission_mm01\",\"state\":\"RUNNING\"}}");
        });
        MapTests.SailFromTheTavern("node_city");
        MapTests.AnswerTheBattlesPresentation();
    }

    // A player who has played the battle tutorials and the extra plunder's (long ago: the tutorial's premium box opens all three boxes)
    // wins the mission's battle (with _ship, against the served _serverResources): the plunder popup offers its extra boxes.
    internal static PopupPlunder WinTheExtraPlunder(string _ship = "ship_fighter_2", string _serverResources = null)
    {
        string log;
        SailIntoTheMissionsBattle(5, _ship, _serverResources);
        FightToTheEnd(true, out log);
        return Plunder();
    }

    // The jump's battle: the enemy comes and the player fights (with _fire) to the battle's end.
    internal static PvPFightManager FightToTheEnd(bool _fire, out string _log, List<int> _tutorialSteps = null, int[] _waitAt = null)
    {
        PvPFightManager fight = null;
        Assert.True(GameRun.TickUntil(() => (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.WAIT_START, 300), "the enemy did not come");
        // Only the fight's own frames are logged, so callers look for exceptions there alone.
        _log = GameRun.Logged(() =>
        {
            Assert.True(GameRun.TickUntil(() => fight.state == PvPFightManager.EFightState.FIGHT, 300), "no fight, state " + fight.state);
            ShipControl control = fight.player1.GetComponent<ShipControl>();
            List<RoomButton> buttons = (List<RoomButton>)typeof(ShipControl).GetField("buttons", Any).GetValue(control);
            // The three buttons are used round-robin below.
            Assert.Equal(3, buttons.Count);
            int next = 0;
            ShipController mine = Side(fight, "player1");
            // Once the selected weapon has fired, the player taps the next weapon's button, then the context HUD of one of the enemy's standing rooms.
            GameRun.TickUntil(() =>
            {
                int step = (int)typeof(PvPFightManager).GetField("currentTutorialStep", Any).GetValue(fight);
                // A step is recorded only when it differs from the last one, so the list holds the
                // step changes, each run counted once.
                if (_tutorialSteps != null && (_tutorialSteps.Count == 0 || _tutorialSteps[_tutorialSteps.Count - 1] != step)) _tutorialSteps.Add(step);
                // The step is recorded before the end check, so the last step (-1 once the
                // tutorial is over) is kept.
                if (fight.state == PvPFightManager.EFightState.END) return true;
                // While at a waiting step nothing is tapped, not even the special room.
                if (_waitAt != null && System.Array.IndexOf(_waitAt, step) >= 0) return false;
                // Room 0 is the special room: it is fired whenever it is ready, whatever weapon is
                // selected.
                if (_fire && mine.IsRoomReady(mine.view.GetSlotFromRoomId(0).roomView)) control.OnRoomButtonSpecial(control.SpecialRoom.gameObject);
                // A new weapon is picked only after the saved room has stopped being active.
                if (!_fire || (control.savedRoom != null && !control.savedRoom.IsActive()) || buttons.Count == 0) return false;
                // next advances even when the button is then skipped, so a destroyed or busy room
                // does not hold up the rotation.
                RoomButton b = buttons[next++ % buttons.Count];
                // Special rooms and destroyed rooms are never targeted.
                ContextHUD target = System.Array.Find(Object.FindObjectsOfType<ContextHUD>(), c => c.room != null && c.room.model.owner == ENEMY && c.room.model.currentHP > 0 && !c.room.model.IsSpecial());
                if (target != null && b.room.currentHP > 0 && !b.room.activated)
                {
                    control.OnRoomButton(b.gameObject);
                    control.OnTapRoom(target.gameObject);
                }
                return false;
            }, 6000);
        });
        Assert.Equal(PvPFightManager.EFightState.END, fight.state);
        return fight;
    }

    static ShipController Side(PvPFightManager _fight, string _player)
    {
        // The side's controller is read from the private "<player>_template" field.
        return (ShipController)typeof(PvPFightManager).GetField(_player + "_template", Any).GetValue(_fight);
    }

    [Fact]
    public void SceneBattleToAWinWithThePlayersCommands()
    {
        string log;
        SceneBattle(true, out log);
        // The player wins (with no commands the AI does: see the loss); the HUD, the views and the AI ran without an exception.
        WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
        Assert.True((bool)map.GetType().GetField("battleVictory", Any).GetValue(map));
        Assert.DoesNotContain("Exception:", log);
        // The end of battle: the extra plunder's tutorial, whose premium box opens the three; their rewards land in the player's soft currency,
        // and on the server, which records the tutorial as played.
        long sc = InstanceManager.MyUserData.softCurrency;
        FollowTheExtraPlunderTutorial();
        // Only soft currency rewards that were actually given are counted.
        long won = InstanceManager.PlunderManager.rewardData.Sum(r => r.type == "sc" && r.given ? r.amount : 0);
        Assert.True(won > 0);
        Assert.Equal(sc + won, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => (long)GameRun.ServerPlayer.User["softCurrency"] == sc + won, 300), "the server holds " + GameRun.ServerPlayer.User["softCurrency"]);
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.Flags["tutorial"]?["ExtraPlunder"] != null, 300), "the tutorial was not recorded");
    }

    // The end of a battle won by a player who has played the battle tutorials but not the extra plunder's: the captain's speech, then the
    // plunder popup with its extra boxes, whose tutorial shows the premium box (the other two off: the player has its gems); the player opens it.
    static PopupPlunder FollowTheExtraPlunderTutorial()
    {
        SpeechBodyOptionView[] ok = MiscTests.ShowSpeechOptions(() => { }, 1);
        // Only the first 30 characters are compared; Substring throws if the localized text is
        // shorter.
        Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text.Contains(Localization.Get("TID_SPEECH_TUTORIAL_EXTRA_PLUNDER").Substring(0, 30)));
        HangarTests.Click(ok[0], "OnSelect");
        PopupPlunder plunder = Plunder();
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.ExtraPlunder, 300), "no extra plunder tutorial");
        Assert.True(UISceneController.Instance.TutorialArrowIsVisible && UISceneController.Instance.IsTutorialCurtainOn, "the tutorial shows no box");
        // Only the premium box, index 2, is enabled.
        Assert.Equal(new[] { false, false, true }, Enumerable.Range(0, 3).Select(i => EconomyTests.Box(plunder, i).GetComponent<VALLARAButton>().isEnabled));
        plunder.OnPlunderButtonClickedEvent(EconomyTests.Box(plunder, 2).gameObject);
        Assert.True(GameRun.TickUntil(() => (bool)typeof(PopupPlunder).GetField("boxesAreCompleted", Any).GetValue(plunder), 600), "the boxes did not open");
        return plunder;
    }

    // The end of a won battle: the plunder popup.
    internal static PopupPlunder Plunder()
    {
        PopupPlunder plunder = null;
        Assert.True(GameRun.TickUntil(() => (plunder = Object.FindObjectOfType<PopupPlunder>()) != null, 600), "no plunder");
        return plunder;
    }

    // The plunder popup, whose free box the player opens before closing it.
    internal static void TakeThePlunder()
    {
        PopupPlunder plunder = Plunder();
        plunder.OnPlunderButtonClickedEvent(plunder.gameObject);
        Assert.True(GameRun.TickUntil(() => (bool)typeof(PopupPlunder).GetField("boxesAreCompleted", Any).GetValue(plunder), 600), "the box did not open");
        plunder.OnCloseClicked(plunder.gameObject);
    }

    // The battle goes on to the plunder; once the ship sails to the node the world map records the tutorial as played.
    static void PlunderTakenRecordsTheTutorial(FlowManager.ETutorialType _tutorial)
    {
        Assert.False(InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(_tutorial));
        TakeThePlunder();
        // The wait is long because the record is written only once the ship has sailed to the
        // node.
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(_tutorial), 3000), "the tutorial was not recorded");
    }

    [Fact]
    public void FirstSceneBattleRunsTheEnergyAndShootTutorial()
    {
        string log;
        List<int> steps = new List<int>();
        SceneBattle(true, out log, steps);
        Assert.DoesNotContain("Exception:", log);
        // The guided steps, as the player's taps answer them: wait for energy, tap the room, tap the target, the target locked.
        Assert.Equal(new[] { 2, 3, 4, 5 }, steps.GetRange(1, 4));
        Assert.Equal(-1, steps[steps.Count - 1]);
        PlunderTakenRecordsTheTutorial(FlowManager.ETutorialType.BattleEnergyAndShoot);
    }

    [Fact]
    public void NextSceneBattleRunsTheSpecialRoomTutorial()
    {
        string log;
        List<int> steps = new List<int>();
        // The energy and shoot tutorial played: the next jump battle opens the special room's. The player waits while it asks to wait.
        SceneBattle(true, out log, steps, 1, new[] { 1, 2, 6 });
        Assert.DoesNotContain("Exception:", log);
        // Choose a room, wait for its energy, tap it, wait for the special room, its presentation, the special room and a target tapped
        // (in one frame), until the battle is won.
        Assert.Equal(new[] { 1, 2, 3, 6, 7, 5, -1 }, steps);
        PlunderTakenRecordsTheTutorial(FlowManager.ETutorialType.BattleSpecialRoom);
    }

    [Fact]
    public void ThirdSceneBattleRunsTheRandomSpecialRoomTutorialThenTheSpecialStrikes()
    {
        string log;
        List<int> steps = new List<int>();
        // The energy and shoot and the special room tutorials played: the next jump battle opens the random special room's. The player waits for the special room.
        SceneBattle(true, out log, steps, 2, new[] { 2 });
        Assert.DoesNotContain("Exception:", log);
        // Shoot, wait for the special room, its presentation, the special room tapped, its shuffling shown, over: the special strike's explanation,
        // the special room tapped again, over.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 1, -1 }, steps);
        Assert.True(InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleRandomSpecialRoom));
        Assert.True(InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleSpecialStrike));
    }

    [Fact]
    public void NextSceneBattleIsLostByTheEnemysFireWhenThePlayerDoesNothing()
    {
        string log;
        SceneBattle(true, out log);
        // The first battle won, the ship sails on to the city, then back to the town: the dice bring the scene's next battle.
        PopupPlunder plunder = FollowTheExtraPlunderTutorial();
        plunder.OnCloseClicked(plunder.gameObject);
        MapTests.SailTo(MapTests.ArrivedAt("node_city"), "node_town");
        MapTests.AnswerTheBattlesPresentation(); // the dice bring main 002's battle, which the captain presents
        PvPFightManager fight = FightToTheEnd(false, out log);
        WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
        Assert.False((bool)map.GetType().GetField("battleVictory", Any).GetValue(map));
        // The player never fired: only the player's ship is damaged, and the enemy keeps its full
        // HP.
        Assert.True(Side(fight, "player1").model.currentHP < Side(fight, "player1").model.maxHP);
        Assert.Equal(Side(fight, "player2").model.maxHP, Side(fight, "player2").model.currentHP);
        // The end of battle: the defeat's results popup; the player's ship goes down exploding as the enemy's last shots land.
        Assert.DoesNotContain("Exception:", GameRun.Logged(() =>
        {
            Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<PopupPvEBattleResults>() != null, 600), "no results popup");
            Assert.True(GameRun.TickUntil(() => Side(fight, "player1").state == ShipController.EShipState.DESTROYED, 600), "the ship did not go down");
            // The 60 extra frames let the explosion play inside the log, so its exceptions would
            // show.
            HangarTests.Frames(60);
        }));
    }
}

