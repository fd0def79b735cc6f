// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): no ads are fetched or shown. A load
// answers after MobileAds.ResponseSeconds of real time: it fails when
// Application.internetReachability is NotReachable and succeeds otherwise. Showing a loaded
// interstitial opens it and then closes it; showing a loaded rewarded ad starts it, rewards it and,
// one response time later, closes it. Each prints a line of what it does.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>Seconds of real time before the service answers a load or a show.</summary>
        public static float ResponseSeconds = 0.5f;

        public static void Initialize(string appId) => Debug.Log("[Ads] initialized " + appId);

        internal static void Load(string what, Func<bool> alive, Action loaded, Action<AdFailedToLoadEventArgs> failed)
        {
            Debug.Log("[Ads] loading " + what);
            bool reachable = Application.internetReachability != NetworkReachability.NotReachable;
            Host.Schedule(ResponseSeconds, () =>
            {
                if (!alive()) return;
                Debug.Log("[Ads] " + what + (reachable ? " loaded" : " failed to load: no network"));
                if (reachable) loaded();
                else failed(new AdFailedToLoadEventArgs { Message = "No network connection" });
            });
        }

        /// <summary>The first step after one response time, the second after another.</summary>
        internal static void Show(string what, Func<bool> alive, Action opened, Action finished)
        {
            Debug.Log("[Ads] showing " + what);
            Host.Schedule(ResponseSeconds, () =>
            {
                if (!alive()) return;
                opened();
                Host.Schedule(ResponseSeconds, () => { if (alive()) finished(); });
            });
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            /// <summary>
            /// Takes no options; the SDK's builder also offers calls such as adding keywords or
            /// test devices.
            /// </summary>
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; } = "reward";
        /// <summary>
        /// Every reward has this fixed type and amount; the SDK takes them from the ad unit's
        /// settings.
        /// </summary>
        public double Amount { get; set; } = 1;
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;
        private bool _loaded, _destroyed;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public InterstitialAd(string adUnitId) { _adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) => MobileAds.Load("interstitial " + _adUnitId, () => !_destroyed,
            () => { _loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); }, e => OnAdFailedToLoad?.Invoke(this, e));

        public bool IsLoaded() => _loaded;

        public void Show()
        {
            if (!_loaded) { Debug.Log("[Ads] interstitial " + _adUnitId + " is not loaded"); return; }
            _loaded = false;
            MobileAds.Show("interstitial " + _adUnitId, () => !_destroyed,
                () => { Debug.Log("[Ads] interstitial opened"); OnAdOpening?.Invoke(this, EventArgs.Empty); },
                () => { Debug.Log("[Ads] interstitial closed"); OnAdClosed?.Invoke(this, EventArgs.Empty); });
        }

        public void Destroy() { _destroyed = true; _loaded = false; }
    }

    public class RewardBasedVideoAd
    {
        private bool _loaded;
        private int _generation;

        public static RewardBasedVideoAd Instance { get; private set; } = new RewardBasedVideoAd();

        /// <summary>A new service instance with no handlers; for Host.Reset.</summary>
        internal static void ResetInstance() { Instance._generation++; Instance = new RewardBasedVideoAd(); }

        public event EventHandler<EventArgs> OnAdLoaded, OnAdStarted, OnAdClosed;
#pragma warning disable CS0067 // nobody clicks a stand-in ad
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore CS0067
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            int generation = _generation;
            MobileAds.Load("rewarded " + adUnitId, () => generation == _generation,
                () => { _loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); }, e => OnAdFailedToLoad?.Invoke(this, e));
        }

        public bool IsLoaded() => _loaded;

        public void Show()
        {
            if (!_loaded) { Debug.Log("[Ads] rewarded ad is not loaded"); return; }
            _loaded = false;
            int generation = _generation;
            MobileAds.Show("rewarded ad", () => generation == _generation,
                () => { Debug.Log("[Ads] rewarded ad started"); OnAdStarted?.Invoke(this, EventArgs.Empty); },
                () =>
                {
                    Debug.Log("[Ads] rewarded ad rewarded");
                    // Every rewarded show ends in a reward; with the SDK, a user who closes the ad
                    // early gets none.
                    OnAdRewarded?.Invoke(this, new Reward());
                    Host.Schedule(MobileAds.ResponseSeconds, () =>
                    {
                        if (generation != _generation) return;
                        Debug.Log("[Ads] rewarded ad closed");
                        OnAdClosed?.Invoke(this, EventArgs.Empty);
                    });
                });
        }
    }

    public class BannerView
    {
        private readonly string _adUnitId;
        private bool _destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        /// <summary>
        /// The size and position are ignored, and Show and Hide only log, since no banner is laid
        /// out or drawn.
        /// </summary>
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { _adUnitId = adUnitId; }

        public void LoadAd(AdRequest request) => MobileAds.Load("banner " + _adUnitId, () => !_destroyed,
            () => OnAdLoaded?.Invoke(this, EventArgs.Empty), e => OnAdFailedToLoad?.Invoke(this, e));

        public void Show() => Debug.Log("[Ads] banner shown");
        public void Hide() => Debug.Log("[Ads] banner hidden");
        public void Destroy() { _destroyed = true; Debug.Log("[Ads] banner destroyed"); }
    }
}
