// Stand-in for the Google Play Games plugin (sign-in service, achievements and leaderboards):
// Activate makes it Social.Active; sign-in succeeds; achievements and scores reported while signed in
// are kept in memory, and their screens print them on standard output.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        /// <summary>
        /// This has no effect in this stub; in the Play Games plugin, setting it turns on the
        /// plugin's debug logging.
        /// </summary>
        public static bool DebugLogEnabled;

        public static PlayGamesPlatform Instance { get; private set; }

        public PlayGamesClient Client = new PlayGamesClient();

        private PlayGamesLocalUser user = new PlayGamesLocalUser();
        private List<PlayGamesAchievement> achievements = new List<PlayGamesAchievement>();
        // The best score on each leaderboard, in the order the boards were first posted to.
        private List<string> boards = new List<string>();
        private Dictionary<string, long> bestScores = new Dictionary<string, long>();

        public static PlayGamesPlatform Activate()
        {
            if (Instance == null)
                Instance = new PlayGamesPlatform();
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public bool IsAuthenticated()
        {
            return user.authenticated;
        }

        public void SignOut()
        {
            user.authenticated = false;
        }

        // Progress is in percent; 100 or more completes the achievement.
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback(false);
                return;
            }
            PlayGamesAchievement achievement = Achievement(achievementID);
            achievement.progress = Math.Max(achievement.progress, progress);
            callback(true);
        }

        // Without the service's catalogue of step totals, a step counts as one percent.
        public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback(false);
                return;
            }
            Achievement(achievementID).progress += steps;
            callback(true);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback(achievements.ToArray());
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!user.authenticated)
            {
                callback(false);
                return;
            }
            // A higher score always counts as better here, while a Play Games leaderboard can be
            // set to rank lower scores first.
            if (!bestScores.ContainsKey(board))
            {
                boards.Add(board);
                bestScores[board] = score;
            }
            bestScores[board] = Math.Max(bestScores[board], score);
            callback(true);
        }

        public void ShowAchievementsUI()
        {
            List<string> lines = new List<string>();
            foreach (PlayGamesAchievement achievement in achievements)
                lines.Add(achievement.id + (achievement.completed ? " (completed)" : " (" + achievement.progress + "%)"));
            Console.WriteLine("[play games] achievements: " + (lines.Count > 0 ? string.Join(", ", lines) : "none"));
        }

        public void ShowLeaderboardUI()
        {
            List<string> lines = new List<string>();
            foreach (string board in boards)
                lines.Add(board + " " + bestScores[board]);
            Console.WriteLine("[play games] leaderboard: " + (lines.Count > 0 ? string.Join(", ", lines) : "no scores"));
        }

        /// <summary>
        /// Any id is accepted and added on first use; the Play Games service knows only the game's
        /// own achievement ids and fails a report for any other id.
        /// </summary>
        private PlayGamesAchievement Achievement(string id)
        {
            foreach (PlayGamesAchievement achievement in achievements)
                if (achievement.id == id)
                    return achievement;
            PlayGamesAchievement added = new PlayGamesAchievement();
            added.id = id;
            achievements.Add(added);
            return added;
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated;

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.WriteLine("[play games] signed in");
            callback(true);
        }
    }

    public class PlayGamesAchievement : IAchievement
    {
        public string id { get; set; }
        public double progress;

        public bool completed
        {
            get { return progress >= 100; }
        }
    }

    public class PlayGamesClient
    {
        // Sign-in never fails here, so the callback is never called.
        public void AddSignInFailedCallback(Action<bool> callback)
        {
        }
    }
}
