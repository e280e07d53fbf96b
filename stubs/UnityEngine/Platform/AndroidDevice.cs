// Stand-in for the Android device behind the Java bridge, with the game's Java plug-ins on it (com.sandstorm.platform.PlatformUtils:
// runtime permissions, alert, settings page, share sheet; com.sandstorm.notifications.LocalNotifications: local and push notifications).
// The player allows what is asked and taps an alert's only button on the next frame; a test's TestRefuseNextAsk makes the player refuse.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class AndroidDevice
    {
        // What the device shows over the game: the latest alert's message, "settings" or "share <file>".
        public static string Shown;
        static readonly HashSet<int> granted = new HashSet<int>(), deniedForever = new HashSet<int>();
        static readonly Queue<bool> refusals = new Queue<bool>();
        static int alertFrame;
        static bool pushRegistered;

        // Test hook: the player refuses the next thing asked; a permission for good with _neverAskAgain.
        public static void TestRefuseNextAsk(bool _neverAskAgain)
        {
            refusals.Enqueue(_neverAskAgain);
        }

        // The player's answer to a dialog asking for something: yes, unless a refusal is queued (_forever: never ask again).
        static bool Allows(out bool _forever)
        {
            _forever = false;
            if (refusals.Count == 0) return true;
            _forever = refusals.Dequeue();
            return false;
        }

        internal static object Call(string _method, object[] _args)
        {
            bool forever;
            switch (_method)
            {
                case "isPermissionGranted": return granted.Contains((int)_args[0]);
                case "isPermissionDeniedForever": return deniedForever.Contains((int)_args[0]);
                case "askPermission":
                    // No dialog once granted or refused for good.
                    if (!granted.Contains((int)_args[0]) && !deniedForever.Contains((int)_args[0]))
                    {
                        if (Allows(out forever)) granted.Add((int)_args[0]);
                        else if (forever) deniedForever.Add((int)_args[0]);
                    }
                    break;
                case "showAlert":
                    Shown = (string)_args[1];
                    alertFrame = Time.frameCount;
                    break;
                case "isAlertClosed": return Time.frameCount > alertFrame;
                case "openSettingsPage": Shown = "settings"; break;
                case "shareImage": Shown = "share " + _args[0]; break;
                // The player is asked first when the game says so.
                case "RegisterForRemoteNotifications": pushRegistered |= !(bool)_args[0] || Allows(out forever); break;
                case "AreRemoteNotificationsRegistered": return pushRegistered;
            }
            return null;
        }

        internal static void Reset()
        {
            Shown = null;
            granted.Clear();
            deniedForever.Clear();
            refusals.Clear();
            pushRegistered = false;
        }
    }
}
