using Galnovia.Ads;

public static class AdController
{
    public static void ShowInterstitialStatic(string adUnitID, System.Action onFinished, System.Action onFailed, System.Action onOpened)
    {
        Adverts.instance.ShowInterstitial(adUnitID, onFinished, onFailed, onOpened);
    }
}
