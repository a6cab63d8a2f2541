// Stand-in for Unity's Social API: an offline sign-in that keeps reported achievements and the best
// score per leaderboard and user in memory, and loads those scores back as leaderboards.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    using LocalUser = SocialPlatforms.Impl.LocalUser;
    using Score = SocialPlatforms.Impl.Score;

    public static class Social
    {
        static readonly LocalUser user = new LocalUser();
        static readonly Dictionary<string, double> progress = new Dictionary<string, double>();
        static readonly List<Score> scores = new List<Score>();

        public static ILocalUser localUser => user;
        /// <summary>The best progress reported per achievement id.</summary>
        public static IReadOnlyDictionary<string, double> ReportedProgress { get; } = new System.Collections.ObjectModel.ReadOnlyDictionary<string, double>(progress);
        /// <summary>The best score reported per leaderboard and user (rank 0).</summary>
        public static IReadOnlyList<IScore> ReportedScores => scores.AsReadOnly();

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok) Social.progress[achievementID] = Math.Max(progress, Social.progress.TryGetValue(achievementID, out var old) ? old : 0);
            Debug.Log("Social.ReportProgress " + achievementID + " " + progress.ToString(CultureInfo.InvariantCulture) + (ok ? "" : " (not signed in)"));
            callback?.Invoke(ok);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated;
            if (ok)
            {
                int i = scores.FindIndex(s => s.leaderboardID == board && s.userID == user.id);
                if (i < 0) scores.Add(new Score(board, user.id, score, 0));
                else if (score > scores[i].value) scores[i] = new Score(board, user.id, score, 0);
            }
            Debug.Log("Social.ReportScore " + board + " " + score + (ok ? "" : " (not signed in)"));
            callback?.Invoke(ok);
        }

        /// <summary>The kept scores of the board, best first with 1-based ranks; none when signed out.</summary>
        public static void LoadScores(string board, Action<IScore[]> callback)
        {
            var list = user.authenticated ? scores.Where(s => s.leaderboardID == board).OrderByDescending(s => s.value).ToList() : new List<Score>();
            callback?.Invoke(list.Select((s, i) => (IScore)new Score(board, s.userID, s.value, i + 1)).ToArray());
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Unity's IUserProfile also has isFriend, state and image; this stub has only the name and id.
    /// </summary>
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    /// <summary>
    /// Unity's ILocalUser also has underage and LoadFriends, which this stub leaves out.
    /// </summary>
    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
    }

    /// <summary>
    /// Unity's IScore also has date, formattedValue and ReportScore, which this stub leaves out.
    /// </summary>
    public interface IScore
    {
        string leaderboardID { get; }
        string userID { get; }
        long value { get; }
        int rank { get; }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    public class UserProfile : IUserProfile
    {
        public UserProfile(string userName, string id) { this.userName = userName; this.id = id; }
        public string userName { get; set; }
        public string id { get; set; }
    }

    public class LocalUser : UserProfile, ILocalUser
    {
        public LocalUser() : base("Player", "local-player") { }
        public bool authenticated { get; internal set; }
        public IUserProfile[] friends { get; set; } = new IUserProfile[0];

        /// <summary>
        /// Sign-in here always succeeds at once, whereas in Unity the result comes from the active
        /// social platform and can be false.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Debug.Log("Social: signed in as " + userName);
            callback?.Invoke(true);
        }
    }

    public class Score : IScore
    {
        public Score(string leaderboardID, string userID, long value, int rank)
        {
            this.leaderboardID = leaderboardID; this.userID = userID; this.value = value; this.rank = rank;
        }
        public string leaderboardID { get; }
        public string userID { get; }
        public long value { get; }
        public int rank { get; }
    }
}
