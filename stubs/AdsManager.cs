// Stand-in for the ad wrapper: it plays no ad and reports success, as a viewer who watches to the end.
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;

    public Action success, fail;

    private void Awake()
    {
        instance = this;
    }

    public void ShowRewardAds(bool interstitial)
    {
        Console.WriteLine("ads: rewarded ad watched");
        success?.Invoke();
    }
}
