// Stand-in for the Google Play Games plug-in: activation, the achievement and leaderboard screens
// (printed) and sign-out of the Social stand-in's local user.
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Debug.Log("PlayGamesPlatform.Activate");
            return Instance;
        }

        /// <summary>
        /// Opens no screen, unlike the plug-in, which shows the native achievements UI; this only
        /// logs a count.
        /// </summary>
        public void ShowAchievementsUI() => Debug.Log("PlayGamesPlatform.ShowAchievementsUI: " + Social.ReportedProgress.Count + " achievements reported");
        public void ShowLeaderboardUI() => Debug.Log("PlayGamesPlatform.ShowLeaderboardUI: " + Social.ReportedScores.Count + " scores reported");

        public void SignOut()
        {
            ((LocalUser)Social.localUser).authenticated = false;
            Debug.Log("PlayGamesPlatform.SignOut");
        }
    }

    public class PlayGamesUserProfile : UserProfile
    {
        public PlayGamesUserProfile(string displayName, string playerId, string avatarUrl) : base(displayName, playerId) { }
    }
}

namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }
}
