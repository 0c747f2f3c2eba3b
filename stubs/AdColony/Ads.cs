// Stands in for the AdColony ad service: a rewarded video that is ready and completes, interstitials that show.
using System;
using UnityEngine;

namespace AdColony
{
    public static class Ads
    {
        /// <summary>Whether a rewarded video is ready (tests set false for the "no video" path).</summary>
        public static bool rewardedVideoReady = true;

        static Ads()
        {
            EngineHost.onReset += () => rewardedVideoReady = true;
        }

        public static bool IsRewardedVideoReady() { return rewardedVideoReady; }

        /// <summary>Plays the video to the end and reports completion (false when none is ready).</summary>
        public static void ShowRewardedVideo(Action<bool> onFinished)
        {
            Debug.Log(rewardedVideoReady ? "AdColony: rewarded video watched" : "AdColony: no rewarded video ready");
            onFinished(rewardedVideoReady);
        }

        public static bool ShowInterstitial()
        {
            Debug.Log("AdColony: interstitial shown");
            return true;
        }
    }
}
