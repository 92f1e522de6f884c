using System;
using UnityEngine;

/// <summary>
/// Asks the ad network for a rewarded video; a video watched to its end adds its reward in coins.
/// </summary>
public class AdsBehaviour : MonoBehaviour
{
    private Action onRewarded;
    private Action onFailed;

    public void RegisterLoadCallbacks(Action onRewarded, Action onFailed)
    {
        this.onRewarded = onRewarded;
        this.onFailed = onFailed;
    }

    public void RequestRewardedVideo()
    {
        AdNetwork.ShowRewardedVideo(OnVideoWatched, OnVideoFailed);
    }

    private void OnVideoWatched(int reward)
    {
        CoinManager.Instance.AddCoins(reward);
        onRewarded?.Invoke();
    }

    private void OnVideoFailed()
    {
        onFailed?.Invoke();
    }
}
