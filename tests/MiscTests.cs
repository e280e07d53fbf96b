using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MiscTests
{
    readonly ITestOutputHelper o;
    public MiscTests(ITestOutputHelper o) { this.o = o; }

    void Try(string what, Action a)
    {
        try { a(); o.WriteLine("OK " + what); }
        catch (Exception e) { o.WriteLine("FAIL " + what + ": " + e.GetType().Name + " " + e.Message + "\n" + e.StackTrace); }
    }

    static SSString S(string text) { SSString s = SSString.GetSSString(); s.Text = text; return s; }

    [Fact]
    public void Explore()
    {
        GameRun.Start(false);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed));
        TopUI top = null;
        Try("topui", () => { top = UISceneController.Instance.GetTopUI(); o.WriteLine("top " + (top != null)); });
        Try("settings", () => { InstanceManager.PopupFactory.GetSettings(); });
        SettingsUI s = null;
        Try("settings open", () => { s = InstanceManager.PopupFactory.GetSettings(); InstanceManager.PopupManager.EnqueuePopup(s); Host.Tick(5); o.WriteLine("count " + InstanceManager.PopupManager.GetPopupsCount()); });
        Try("music", () => { s.OnChangeMusic(); Host.Tick(2); o.WriteLine("music " + InstanceManager.SettingsManager.IsMusicEnabled()); });
        Try("lang", () => { s.OnLanguage(); Host.Tick(5); });
        Try("credits", () => { s.OnCreditsClicked(); Host.Tick(5); });
        Try("notif", () => { s.OnNotifications(); Host.Tick(5); });
        Try("profile", () => { InstanceManager.PopupManager.OpenPopupProfile(); Host.Tick(5); });
        Try("inbox", () => { InstanceManager.PopupManager.OpenPopupInbox(); Host.Tick(5); });
        Try("friends", () => { InstanceManager.PopupManager.OpenInviteFriendsPopup(); Host.Tick(5); });
        Try("insertname", () => { var p = InstanceManager.PopupFactory.GetPopupInsertName(); InstanceManager.PopupManager.EnqueuePopup(p); Host.Tick(5); });
        Try("crosspromo", () => { var p = InstanceManager.PopupFactory.GetPopupCrossPromo(); InstanceManager.PopupManager.EnqueuePopup(p); Host.Tick(5); });
        Try("welcome", () => { var p = InstanceManager.PopupFactory.GetWelcome(); o.WriteLine("welcome " + (p != null)); });
        Try("back", () => { int n = InstanceManager.PopupManager.GetPopupsCount(); InstanceManager.PopupManager.OnBackPressed(); Host.Tick(30); o.WriteLine("back " + n + "->" + InstanceManager.PopupManager.GetPopupsCount()); });
        SpeechTask.EAnswer ans = SpeechTask.EAnswer.None; bool done = false;
        Try("speech", () => {
            SpeechTask t = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromParams("character_1", new List<SSString> { S("hi") }, new List<SSString> { S("yes"), S("no") }, new List<SpeechOption.EIconType> { SpeechOption.EIconType.None, SpeechOption.EIconType.None });
            t.SetOptionAnswers(new List<SpeechTask.EAnswer> { SpeechTask.EAnswer.Yes, SpeechTask.EAnswer.No });
            t.Perform(() => done = true, (id, a) => ans = a);
            Host.Tick(60);
            SpeechBodyOptionView[] views = UnityEngine.Object.FindObjectsOfType<SpeechBodyOptionView>();
            o.WriteLine("views " + views.Length + " playing " + UISceneController.Instance.IsASpeechMissionBeingPlayed());
            foreach (var v in views) o.WriteLine(" v " + v.name);
            if (views.Length > 0) views[views.Length - 1].OnSelect();
            Host.Tick(120);
            o.WriteLine("done " + done + " ans " + ans);
        });
        o.WriteLine("tasks " + (InstanceManager.TaskManager != null));
    }
}
