// Stand-in for the ad network: a rewarded video is reported watched one second later with its ad unit's reward; a test's own call can make it have none.
using System;
using UnityEngine;

public class AdNetwork
{
    // The reward of the rewarded-video ad unit, in coins.
    public static int RewardCoins = 25;
    public static bool HasVideo = true;

    public static void ShowRewardedVideo(Action<int> onRewarded, Action onFailed)
    {
        Engine.After(1f, () =>
        {
            if (HasVideo)
            {
                onRewarded(RewardCoins);
            }
            else
            {
                onFailed();
            }
        });
    }
}
