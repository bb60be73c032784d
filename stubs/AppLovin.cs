// Stand-in for the AppLovin ad network: a rewarded ad is always ready.
public static class AppLovin
{
    public static bool IsIncentInterstitialReady(string placement) => true;
}
