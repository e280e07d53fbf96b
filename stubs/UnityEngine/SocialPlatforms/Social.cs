// Stand-in for the Unity engine (UnityEngine.dll): Social (Game Center / Play Games): never signed in unless a test signs in.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
    public static class Social
    {
        private static LocalUser user = new LocalUser();

        public static readonly List<KeyValuePair<string, double>> ReportedProgress = new List<KeyValuePair<string, double>>();

        public static ILocalUser localUser { get { return user; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            ReportedProgress.Add(new KeyValuePair<string, double>(achievementID, progress));
            if (callback != null) callback(user.authenticated);
        }

        /// <summary>
        /// Both do nothing in this stub, while Unity opens the platform's achievements or
        /// leaderboard screen.
        /// </summary>
        public static void ShowAchievementsUI() { }
        public static void ShowLeaderboardUI() { }

        public static void Reset()
        {
            user = new LocalUser();
            ReportedProgress.Clear();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(System.Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public string userName { get; set; } = "";
        public string id { get; set; } = "0";
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public bool authenticated { get; set; }
        public IUserProfile[] friends { get; set; } = new IUserProfile[0];

        /// <summary>
        /// This signs no one in, unlike Unity; it only reports the authenticated flag that a test
        /// sets.
        /// </summary>
        public void Authenticate(System.Action<bool> callback)
        {
            if (callback != null) callback(authenticated);
        }
    }
}
