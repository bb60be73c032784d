// Stand-in for EasyMobile's ad and game-service calls: it shows no ad and reaches no service, it
// prints what happened.
using System;

namespace EasyMobile
{
    public static class AdManager
    {
        public static void ShowInterstitialAd() => Console.WriteLine("ads: interstitial shown");
    }

    public static class GameServiceManager
    {
        public static void UnlockAchievement(string name) => Console.WriteLine($"game services: achievement {name} unlocked");
    }
}
