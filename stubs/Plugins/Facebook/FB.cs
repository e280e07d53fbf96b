// Stand-in for the Facebook SDK for Unity (Facebook.Unity): answers on a later frame; sign-in never logged in unless a test sets FB.TestAccount; payments unpaid.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST
    }

    public interface IResult
    {
        string Error { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppRequestResult : IResult { }

    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
    }

    public interface IPayResult : IResult
    {
        long ErrorCode { get; }
    }

    class FBResult : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IAppLinkResult, IPayResult
    {
        public string Error { get; set; }
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
        public string Url { get; set; }
        public string TargetUrl { get; set; }
        public long ErrorCode { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public AccessToken(string userId, string tokenString, params string[] permissions)
        {
            UserId = userId;
            TokenString = tokenString;
            Permissions = permissions;
        }

        public string UserId { get; private set; }
        public string TokenString { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FacebookSettings
    {
        public static string AppId = string.Empty;
    }

    public static class FB
    {
        // Test hook: the account a sign-in succeeds with; null (default) means every sign-in is cancelled.
        public static AccessToken TestAccount;
        // Test hook: the ids of the signed-in account's friends.
        public static readonly List<string> TestFriends = new List<string>();
        // What the game asked for (API queries, shares, requests), in order.
        public static readonly List<string> Calls = new List<string>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static void Answer<T>(FacebookDelegate<T> callback, FBResult r) where T : IResult
        {
            // The SDK fills RawResult with the server's JSON; here a result without a body gets
            // "{}", or an object holding only the Error text.
            if (r.RawResult == null) r.RawResult = r.Error == null ? "{}" : "{\"error\":\"" + r.Error + "\"}";
            if (callback != null) PluginLoop.Later(() => callback((T)(object)r));
        }

        static FBResult NotLoggedIn() { return new FBResult { Error = IsLoggedIn ? null : "not logged in" }; }

        public static void Init(InitDelegate onInitComplete)
        {
            PluginLoop.Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Calls.Add("login");
            AccessToken.CurrentAccessToken = TestAccount;
            Answer(callback, new FBResult { Cancelled = TestAccount == null, AccessToken = TestAccount });
        }

        public static void LogOut()
        {
            Calls.Add("logout");
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Calls.Add("api " + query);
            FBResult r = NotLoggedIn();
            // Any /me query gets the same body, with the user id as both id and name and
            // TestFriends as friends, whatever fields it asks for; other queries get an empty url,
            // where the SDK returns what the Graph API sends.
            if (r.Error == null && query.StartsWith("/me"))
            {
                string id = AccessToken.CurrentAccessToken.UserId;
                string friends = string.Join(",", TestFriends.ConvertAll(f => "{\"id\":\"" + f + "\"}"));
                r.RawResult = "{\"id\":\"" + id + "\",\"name\":\"" + id + "\",\"friends\":{\"data\":[" + friends + "]}}";
            }
            else if (r.Error == null)
            {
                r.RawResult = "{\"data\":{\"url\":\"\"}}";
            }
            Answer(callback, r);
        }

        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
        {
            Calls.Add("share " + contentURL);
            Answer(callback, NotLoggedIn());
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Calls.Add("request " + message);
            // Every request ends cancelled without any dialog, so no recipients are ever returned.
            Answer(callback, new FBResult { Cancelled = true });
        }

        public static class Mobile
        {
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback)
            {
                // Never carries a Url or TargetUrl, as if no deferred link existed.
                Answer(callback, new FBResult());
            }
        }

        public static class Canvas
        {
            public static void Pay(string productID, string action, int quantity, FacebookDelegate<IPayResult> callback)
            {
                Calls.Add("pay " + productID);
                Answer(callback, new FBResult { Cancelled = true, ErrorCode = 1383010, Error = "payment cancelled" });
            }
        }
    }
}
