// Stand-in for the Sina Weibo SDK's Unity plug-in (WeiboSDK): answers on a later frame; never logged in unless a test sets WeiboSDK.TestAccount.
using System;

public static class WeiboSDK
{
    public class User
    {
        public string id;
        public string screenName;
        public string avatarUrl;
    }

    // Test hook: the account a login succeeds with; null (default) means every login fails.
    public static User TestAccount;

    // Answers the logged-in user, or null when the login failed.
    public static void Login(Action<User> onDone)
    {
        PluginLoop.Later(() => onDone(TestAccount));
    }
}
