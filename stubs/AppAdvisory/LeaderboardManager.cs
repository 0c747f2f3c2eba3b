// Stands in for AppAdvisory.social's LeaderboardManager: signs in through Social and writes the reported score to the log.
using UnityEngine;

namespace AppAdvisory.social
{
    public static class LeaderboardManager
    {
        public static string LEADERBOARDID;
        public static bool LEADERBOARD_INIT_IS_INITIALIZED;
        private static bool initialized;

        static LeaderboardManager()
        {
            EngineHost.onReset += () => { LEADERBOARDID = null; LEADERBOARD_INIT_IS_INITIALIZED = false; initialized = false; };
        }

        public static void Init()
        {
            Social.localUser.Authenticate(success => initialized = success);
        }

        public static bool IsInitialized() { return initialized; }

        public static void ReportScore(int score)
        {
            Debug.Log(string.Format("Leaderboard {0}: score {1}", LEADERBOARDID, score));
        }
    }
}
