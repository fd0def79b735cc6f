/*
 * Drives Adverts through its public calls against the GoogleMobileAds API and checks both the
 * callbacks the game receives and the log lines Adverts writes. Each test advances game time with
 * Run, sometimes by a single Frame. Failures and timeouts are forced by turning the network off
 * through Application.internetReachability or by slowing the ads service through
 * MobileAds.ResponseSeconds. The ShowRewarded and ShowInterstitial helpers record callback order
 * in _calls, and Loads counts load attempts from the log.
 */
using Galnovia.Ads;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

/// <summary>Adverts' caching, retries, timeouts and failure paths against the ads service.</summary>
public class AdvertsTests : GameTest
{
    private const string Id = "unit";
    /// <summary>
    /// The helpers below fill this in the order the callbacks fire, so the tests check order as
    /// well as which callbacks fired.
    /// </summary>
    private readonly List<string> _calls = new List<string>();

    private void ShowRewarded() => Adverts.instance.ShowRewarded(Id, () => _calls.Add("complete"), () => _calls.Add("closed"), () => _calls.Add("failed"), () => _calls.Add("loaded"));
    private void ShowInterstitial() => Adverts.instance.ShowInterstitial(Id, () => _calls.Add("finished"), () => _calls.Add("failed"), () => _calls.Add("opened"));
    /// <summary>
    /// Counts exact log lines, so it depends on Adverts logging this text once per load attempt of
    /// this kind for this Id.
    /// </summary>
    private int Loads(string kind) => Logs.Count(l => l == "[Ads] loading " + kind + " " + Id);

    [Fact]
    public void Interstitial_is_cached_shown_and_reloaded_at_most_three_times_after_failures()
    {
        Assert.False(Adverts.instance.IsInterstitialAvailable(Id));
        ShowInterstitial();
        // With nothing cached, the show fails by the next frame, and 0.6 seconds later an ad is
        // cached.
        Run(Frame);
        Assert.Equal(new[] { "failed" }, _calls);
        Run(0.6f);
        Assert.True(Adverts.instance.IsInterstitialAvailable(Id));

        _calls.Clear();
        // Of two shows in a row, one fails while the other opens and finishes, and the failure is
        // reported before opened.
        ShowInterstitial();
        ShowInterstitial();
        Run(1.2f);
        Assert.Equal(new[] { "failed", "opened", "finished" }, _calls);

        // The reload at the close is still pending; each failed show reloads a fresh ad until the
        // fourth failure in a row.
        Application.internetReachability = NetworkReachability.NotReachable;
        for (int i = 0; i < 5; i++)
            ShowInterstitial();
        Assert.Equal(1 + 1 + 1 + 2, Loads("interstitial"));
        Assert.Contains(Logs, l => l.StartsWith("------------ OnInterstitialFailed too many fails: 4"));
    }

    [Fact]
    public void Failed_reload_destroys_the_failed_interstitial_and_not_the_one_being_shown()
    {
        // Asking about availability for both units gives each a cached ad, which the later shows
        // rely on.
        Adverts.instance.IsInterstitialAvailable(Id);
        Adverts.instance.IsInterstitialAvailable("other");
        Run(0.6f);
        ShowInterstitial();
        Run(0.6f);
        Application.internetReachability = NetworkReachability.NotReachable;
        // A reload of Id fails offline during this half second; the check below shows that this
        // failure left the ad for other in place.
        Run(0.5f);
        Logs.Clear();
        Adverts.instance.ShowInterstitial("other", null, () => { }, null);
        Run(0.6f);
        Assert.Contains("[Ads] interstitial opened", Logs);
    }

    [Fact]
    public void Interstitial_that_does_not_open_within_four_seconds_fails()
    {
        Adverts.instance.IsInterstitialAvailable(Id);
        Run(0.6f);
        MobileAds.ResponseSeconds = 5f;
        ShowInterstitial();
        // 3.9 and 4.1 seconds bracket the four-second limit; the later 6 seconds go past the
        // service's 5-second answer, which must not add a second callback.
        Run(3.9f);
        Assert.Empty(_calls);
        Run(0.2f);
        Assert.Equal(new[] { "failed" }, _calls);
        Run(6f);
        Assert.Equal(new[] { "failed" }, _calls);
    }

    [Fact]
    public void Rewarded_preload_is_shown_without_a_new_load_and_preloads_the_next()
    {
        Adverts.instance.PreloadRewarded(Id);
        Run(0.6f);
        Assert.Equal(1, Loads("rewarded"));
        ShowRewarded();
        ShowRewarded();
        // The second show fails while the first is under way, and the second load counted below is
        // the preload of the next ad.
        Run(1.7f);
        Assert.Equal(new[] { "loaded", "failed", "complete", "closed" }, _calls);
        Assert.Equal(2, Loads("rewarded"));
    }

    [Fact]
    public void Rewarded_asked_during_a_preload_is_shown_when_the_preload_ends()
    {
        Adverts.instance.PreloadRewarded(Id);
        ShowRewarded();
        Assert.Contains("[Ads] Show rewarded ad - already preloading", Logs);
        // The show waits for the preload instead of starting a load of its own, so the ad is shown
        // exactly once.
        Run(2.1f);
        Assert.Equal(1, Logs.Count(l => l == "[Ads] showing rewarded ad"));
        Assert.Equal(new[] { "loaded", "complete", "closed" }, _calls);
    }

    [Fact]
    public void Killing_a_rewarded_load_closes_it()
    {
        ShowRewarded();
        Adverts.instance.KillRewardedLoading();
        // Killing the load reports closed only, with neither failed nor complete.
        Run(1.2f);
        Assert.Equal(new[] { "closed" }, _calls);
    }

    [Fact]
    public void Rewarded_load_fails_after_sixty_seconds_or_at_once_without_network()
    {
        MobileAds.ResponseSeconds = 100f;
        ShowRewarded();
        // 100 seconds is past the sixty-second limit, so only the timeout can give the failure
        // seen between 59.9 and 60.1 seconds.
        Run(59.9f);
        Assert.Empty(_calls);
        Run(0.2f);
        Assert.Equal(new[] { "failed" }, _calls);

        _calls.Clear();
        Application.internetReachability = NetworkReachability.NotReachable;
        ShowRewarded();
        Run(Frame);
        Assert.Equal(new[] { "failed" }, _calls);
        Assert.Contains("[Ads] Rewarded failed because:\nNo internet connection", Logs);
    }

    [Fact]
    public void Banner_loads_hidden_shows_hides_and_is_dropped_when_it_fails()
    {
        Adverts.instance.LoadBanner(Id);
        Run(0.6f);
        Assert.True(Adverts.instance.IsBannerLoaded());
        Assert.DoesNotContain("[Ads] banner shown", Logs);
        Adverts.instance.ShowBannerAdvert(Id);
        Assert.Contains("[Ads] banner shown", Logs);
        Adverts.instance.HideBannerAdvert(Id);
        Assert.Equal("[Ads] banner hidden", Logs.Last());

        Host.Reset();
        Logs.Clear();
        Application.internetReachability = NetworkReachability.NotReachable;
        Adverts.instance.ShowBannerAdvert(Id);
        // Offline, the banner load fails and the banner is destroyed rather than kept.
        Run(0.6f);
        Assert.False(Adverts.instance.IsBannerLoaded());
        Assert.Contains("[Ads] banner destroyed", Logs);

        // A show asked before the banner has loaded shows it once it loads.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Adverts.instance.ShowBannerAdvert(Id);
        Run(0.6f);
        // Logs were cleared earlier, so exactly one shown line means the pending show ran once the
        // load finished and was not repeated.
        Assert.Equal(1, Logs.Count(l => l == "[Ads] banner shown"));
    }
}
