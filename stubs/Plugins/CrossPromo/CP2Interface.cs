// Stand-in for the cross-promotion plug-in's C# wrapper (CP2Interface, CrossPromo2Android): records what it is given, never shows anything.
using System;
using System.Collections.Generic;

public interface CP2Interface
{
    void InitCrossPromo(IntPtr activity, string appId, int installDays, int retentionDays, int playerScore, int adZone, int purchases, int updateIntervalSec);
    void UpdateGameParams(int installDays, int retentionDays, int playerScore, int adZone, int purchases);
    void subscribeEvents();
    void unsubscribeEvents();
    void ShowInterstitial(bool show);
    void ShowMoreGames(bool show);
    void ShowBanner(bool show);
    void TriggerOnPause();
    void TriggerOnResume();
}

public class CrossPromo2Android : CP2Interface
{
    // What the game asked for, in order.
    public static readonly List<string> Calls = new List<string>();

    public void InitCrossPromo(IntPtr activity, string appId, int installDays, int retentionDays, int playerScore, int adZone, int purchases, int updateIntervalSec)
    {
        Calls.Add("init " + appId + " " + installDays + " " + retentionDays + " " + playerScore + " " + adZone + " " + purchases + " " + updateIntervalSec);
    }

    public void UpdateGameParams(int installDays, int retentionDays, int playerScore, int adZone, int purchases)
    {
        Calls.Add("params " + installDays + " " + retentionDays + " " + playerScore + " " + adZone + " " + purchases);
    }

    public void subscribeEvents() { Calls.Add("subscribe"); }
    public void unsubscribeEvents() { Calls.Add("unsubscribe"); }
    public void ShowInterstitial(bool show) { Calls.Add("interstitial " + show); }
    public void ShowMoreGames(bool show) { Calls.Add("moregames " + show); }
    public void ShowBanner(bool show) { Calls.Add("banner " + show); }
    public void TriggerOnPause() { Calls.Add("pause"); }
    public void TriggerOnResume() { Calls.Add("resume"); }
}
