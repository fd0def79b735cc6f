/*
 * Singleton wrapper over Google Mobile Ads for interstitial, rewarded video and banner ads. A
 * shared _adDisplayed flag lets only one interstitial or rewarded ad be requested for display at a
 * time; a request made while it is set fails at once. Interstitials are cached per unit ID, with a
 * count of consecutive load failures, and are reloaded after a close or recreated after a failure.
 * The rewarded ad has a direct show path and a preload path that share one SDK object, guarded by
 * a 60-second timeout. Caller callbacks are queued to the main thread through Loom, and the queued
 * handler is what releases the display slot.
 */
using GoogleMobileAds;
using GoogleMobileAds.Api;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Galnovia.Helpers;

namespace Galnovia.Ads
{
	public class Adverts : MonoSingleton<Adverts>
	{
		// =============================================

		public enum Type { rewarded, interstitial };

		// =============================================
		
		const float REWARDED_TIMEOUT = 60f;
		/// <summary>
		/// Seconds a shown interstitial may take to report opening before it is treated as failed
		/// and discarded.
		/// </summary>
		const float INTERSTITIAL_TIMEOUT = 4f;
		/// <summary>
		/// A failing interstitial is recreated and reloaded while its failure count is at most 3,
		/// so the fourth consecutive failure stops the retries.
		/// </summary>
		const int INTERSTITIAL_MAX_LOAD_ON_FAIL = 3;

		// =============================================
		
		private const string DEBUG_LOG_TAG = "Ads";

		
		// =============================================
		
		bool _adDisplayed = false;

		// =============================================
		
		InterstitialAd _interstitialAd;
		Coroutine _interstitialTimeoutCoroutine = null;

		/// <summary>
		/// Callbacks for the interstitial being shown now. They are replaced by each ShowInterstitial
		/// call made while no ad is displayed, and cleared by ClearInterstitial.
		/// </summary>
		System.Action _onInterstitialFinished;
		System.Action _onInterstitialFailed;
		System.Action _onInterstitialOpened;

		/// <summary>
		/// Per-unit-ID cache of interstitial objects, with their handler state and failure counts.
		/// </summary>
		CachedInterstitials _cachedInterstitials;

		// =============================================
		
		RewardBasedVideoAd _rewardedAd;
		Coroutine _rewardedTimeoutCoroutine = null;
		
		/// <summary>
		/// Loading marks a load started by ShowRewarded, preloading one started by PreloadRewarded,
		/// and loaded a finished preload with no show pending.
		/// </summary>
		bool _isRewardedLoading = false;
		bool _isRewardedPreloading = false;
		bool _isRewardedLoaded = false;
		/// <summary>
		/// These flags track which handler sets are subscribed on _rewardedAd, so no set is added
		/// twice; the reward flag is never reset in this class, so OnRewardedFinished is added at
		/// most once.
		/// </summary>
		bool _rewardedEventsAdded = false;
		bool _rewardedBonusEventAdded = false;
		bool _rewardedPreloadingEventsAdded = false;
		
		/// <summary>
		/// Set when ShowRewarded arrives during a preload, so the preload's completion shows the
		/// ad.
		/// </summary>
		bool _displayAdAfterPreloading = false;
		
		/// <summary>
		/// Only the first unit ID given is kept here, and the automatic preload after a close or
		/// reward uses it.
		/// </summary>
		string _rewardedUnitId = string.Empty;
		
		System.Action _onRewardedComplete;
		System.Action _onRewardedClosed;
		System.Action _onRewardedFailed;
		System.Action _onRewardedLoaded;
		System.Action _onRewardedOpened;

		// =============================================

		BannerView _bannerView;
		/// <summary>
		/// The requested visibility, which HandleBannerLoaded applies once loading finishes.
		/// </summary>
		bool _bannerHidden = true;
		bool _bannerLoading = false;
		bool _bannerLoaded = false;
		bool _bannerEventsAdded = false;
		

		// #########################################################################################################################
		// #################################### INTERSTITIAL

		public bool IsInterstitialAvailable(string adUnitID){
			// Asking also warms the cache: the ad for this ID is created if needed and a load is
			// started when it isn't loaded, yet the method still returns false while any ad is
			// displayed.
			InterstitialAd interstitialAd = GetInterstitial(adUnitID);
			
			if (!interstitialAd.IsLoaded())
				LoadInterstitial(interstitialAd);
			
			if (_adDisplayed)
				return false;

			return interstitialAd.IsLoaded();
		}
		

		/// <summary>
		/// Loom is set up here, before any ad call can queue work on it.
		/// </summary>
		public void Awake(){
			_cachedInterstitials = new CachedInterstitials();
			Loom.Initialize();
			DontDestroyOnLoad(gameObject);
		}


		/// <summary>
		/// A request for an unloaded ad fails immediately, and that failure path counts the failure
		/// and starts a fresh reload.
		/// </summary>
		public void ShowInterstitial(string adUnitID, System.Action onFinished, System.Action onFailed, System.Action onOpened) {

			// The displayed ad keeps its callbacks and its slot; only this request fails.
			if (_adDisplayed){
				DDebug.LogWarning("Interstitial failed because:\nInterstitial ads cant be displayed now. Another ad is currently displayed", DEBUG_LOG_TAG);
				if (onFailed != null)
					Loom.QueueOnMainThread(onFailed);
				return;
			}
			
			// Callbacks are stored before the check below, so an early failure still reaches
			// onFailed.
			_onInterstitialFinished = onFinished;
			_onInterstitialFailed = onFailed;
			_onInterstitialOpened = onOpened;
			
			_interstitialAd = GetInterstitial(adUnitID);
			
			if (!_interstitialAd.IsLoaded()){
				ShowInterstitialFailed("Failed to show interstitial as its not loaded yet", _interstitialAd);
				return;
			}
			
			// Taken only once a loaded ad is about to show; ClearInterstitial releases it after
			// the close or failure callback has run.
			_adDisplayed = true;

			// The attached flag lives in the cache entry, so an ad recreated for the same ID gets
			// its handlers again.
			if (!_cachedInterstitials.AreEventsAttachedFor(adUnitID)){
				
				_interstitialAd.OnAdOpening += OnInterstitialOpened;
				_interstitialAd.OnAdClosed += OnInterstitialClosed;
				_interstitialAd.OnAdFailedToLoad += OnInterstitialFailed;
				_interstitialAd.OnAdLoaded += OnInterstitialLoaded;
				
				_cachedInterstitials.SetEventsAttached(adUnitID, true);
				
			}

			
			// The timeout coroutine is started on the main thread, replacing any earlier one.
			Loom.QueueOnMainThread(delegate {
				KillInterstitialTimeout();
				_interstitialTimeoutCoroutine = StartCoroutine(InterstitialTimeout());
			});


			_interstitialAd.Show();
			
		}


		void KillInterstitialTimeout()
		{
			if (_interstitialTimeoutCoroutine != null)
				StopCoroutine(_interstitialTimeoutCoroutine);
			_interstitialTimeoutCoroutine = null;
		}
		
		/// <summary>
		/// If no open event cancels it within 4 seconds, the show is reported as failed. The
		/// failure path may already have discarded and reloaded the ad; any ad still held is then
		/// removed from the cache.
		/// </summary>
		IEnumerator InterstitialTimeout()
		{
			yield return new WaitForSeconds(INTERSTITIAL_TIMEOUT);
			
			ShowInterstitialFailed("Interstitial ad killed after timeout", _interstitialAd);
			
			if (_interstitialAd != null)
				NullInterstitial();
			
			KillInterstitialTimeout();
		}
		
		/// <summary>
		/// Works only on _interstitialAd: it unsubscribes the handlers, then destroys the ad
		/// through the cache and forgets it. Callers that target another ad swap it in first.
		/// </summary>
		void NullInterstitial()
		{
			
			DDebug.LogError("------------ NullInterstitial: "+_interstitialAd, string.Empty);
			
			if (_interstitialAd != null){
				_interstitialAd.OnAdOpening -= OnInterstitialOpened;
				_interstitialAd.OnAdClosed -= OnInterstitialClosed;
				_interstitialAd.OnAdFailedToLoad -= OnInterstitialFailed;
				_interstitialAd.OnAdLoaded -= OnInterstitialLoaded;
				
				_cachedInterstitials.Remove(_interstitialAd);
				_interstitialAd = null;
			}
		}
		
		
		/// <summary>
		/// A new ad is created unloaded; callers start the load themselves.
		/// </summary>
		InterstitialAd GetInterstitial(string adUnitID){
			
			InterstitialAd interstitialAd;
			
			if (_cachedInterstitials.Contain(adUnitID)){
				interstitialAd = _cachedInterstitials.Get(adUnitID);
			} else {
				interstitialAd = new InterstitialAd(adUnitID);
				_cachedInterstitials.Add(adUnitID, interstitialAd);
			}
			
			return interstitialAd;
		}

		InterstitialAd LoadInterstitial(string adUnitID){
			InterstitialAd interstitial = GetInterstitial(adUnitID);
			return LoadInterstitial(interstitial);
		}
		
		InterstitialAd LoadInterstitial(InterstitialAd interstitial){
			DDebug.LogError("------------ LoadInterstitial", string.Empty);

			// Every load uses a fresh AdRequest with no extra settings.
			interstitial.LoadAd(CreateAdRequest());
			return interstitial;
		}


		/// <summary>
		/// Local failures go through the same handler as SDK load failures, with the given reason
		/// as the message.
		/// </summary>
		void ShowInterstitialFailed(string reason, InterstitialAd interstitial){
			AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs(){ Message = reason };
			OnInterstitialFailed(interstitial, args);
		}

		/// <summary>
		/// The caller's failure callback runs later on the main thread, and that handler also
		/// releases the display slot; with no callback the slot is released at once.
		/// </summary>
		void OnInterstitialFailed(object sender, AdFailedToLoadEventArgs args)
		{
			string message = args != null ? "Interstitial failed because:\n" + args.Message : "Interstitial failed but no AdFailedToLoadEventArgs object supplied";
			DDebug.LogWarning(message, DEBUG_LOG_TAG);
			if (_onInterstitialFailed != null) {
				DDebug.LogError("------------ OnInterstitialFailed\n"+System.Environment.StackTrace, string.Empty);
				Loom.QueueOnMainThread(InterstitialFailedMainThread);
			} else {
				ClearInterstitial();
			}

			if (sender != null){

				InterstitialAd failedAd = sender as InterstitialAd;
				
				// Example: failure counts 1, 2 and 3 each recreate the ad, while on the fourth the
				// ad is left unloaded until IsInterstitialAvailable or a close calls
				// LoadInterstitial on it.
				_cachedInterstitials.IncrementNumFailedLoads(failedAd);

				if (_cachedInterstitials.GetNumFailedLoads(failedAd) <= INTERSTITIAL_MAX_LOAD_ON_FAIL){
					PreloadFreshInterstitial(failedAd);
				} else {
					DDebug.LogError("------------ OnInterstitialFailed too many fails: "+_cachedInterstitials.GetNumFailedLoads(failedAd), string.Empty);
				}

			} else {
				// With no sender, the failed ad is unknown, so the current one is discarded
				// completely.
				ExterminateInterstitial();
			}
		}

		void InterstitialFailedMainThread(){
			if (_onInterstitialFailed != null)
				_onInterstitialFailed();
			ClearInterstitial();
		}
		/// <summary>
		/// A successful load resets the failure count, so the retry limit applies only to
		/// consecutive failures.
		/// </summary>
		void OnInterstitialLoaded(object sender, EventArgs args)
		{

			DDebug.LogError("------------ OnInterstitialLoaded", string.Empty);

			if (sender != null){
				_cachedInterstitials.ResetNumFailedLoads(sender as InterstitialAd);
			} else {
				ExterminateInterstitial();
			}
		}

		/// <summary>
		/// After the ad is dismissed, the finish callback is queued and the same ad object is
		/// reloaded for its next showing.
		/// </summary>
		void OnInterstitialClosed(object sender, EventArgs args)
		{
			
			DDebug.LogError("------------ OnInterstitialClosed", string.Empty);

			if (_onInterstitialFinished != null) {
				Loom.QueueOnMainThread(InterstitialClosedMainThread);
			} else {
				ClearInterstitial();
			}

			if (sender != null){
				LoadInterstitial(sender as InterstitialAd);
			} else {
				ExterminateInterstitial();
			}

		}

		void InterstitialClosedMainThread(){
			if (_onInterstitialFinished != null)
				_onInterstitialFinished();
			ClearInterstitial();
		}
		
		void OnInterstitialOpened(object sender, EventArgs args)
		{
			Loom.QueueOnMainThread(InterstitialOpenedMainThread);
		}

		/// <summary>
		/// Opening cancels the 4-second timeout, so only ads that never open are discarded.
		/// </summary>
		void InterstitialOpenedMainThread(){
			KillInterstitialTimeout();
			if (_onInterstitialOpened != null)
				_onInterstitialOpened();
		}

		
		/// <summary>
		/// The ID and failure count are read before NullInterstitial, because removing the ad drops
		/// its entry from the cache; the fresh ad keeps the count.
		/// </summary>
		void PreloadFreshInterstitial(InterstitialAd interstitial){
			DDebug.LogError("------------ PreloadFreshInterstitial\n"+System.Environment.StackTrace, string.Empty);

			string id = _cachedInterstitials.GetIDOf(interstitial);
			int numFailedLoads = _cachedInterstitials.GetNumFailedLoads(interstitial);
			
			// NullInterstitial only acts on _interstitialAd, so the failed ad is swapped in for
			// it, and the ad being shown is restored unless it was the failed one.
			InterstitialAd current = _interstitialAd;
			_interstitialAd = interstitial;
			NullInterstitial();
			if (current != interstitial)
				_interstitialAd = current;

			_cachedInterstitials.SetNumFailedLoads(LoadInterstitial(id), numFailedLoads);
		}


		/// <summary>
		/// The shown ad is forgotten but not destroyed, because the cache still holds and owns it.
		/// </summary>
		void ClearInterstitial(){
			DDebug.LogError("------------ ClearInterstitial\n"+System.Environment.StackTrace, string.Empty);
			_onInterstitialFinished = null;
			_onInterstitialFailed = null;
			_onInterstitialOpened = null;
			_interstitialAd = null;
			_adDisplayed = false;
		}

		/// <summary>
		/// Callbacks and the display slot are cleared first, then the same ad is unsubscribed,
		/// destroyed and removed from the cache.
		/// </summary>
		void ExterminateInterstitial(){
			DDebug.LogError("------------ ExterminateInterstitial\n"+System.Environment.StackTrace, string.Empty);
			InterstitialAd failedAd = _interstitialAd;
			ClearInterstitial();
			_interstitialAd = failedAd;
			NullInterstitial();
		}

		// #########################################################################################################################
		// #################################### REWARDED AD

		public void ShowRewarded(string unitID, System.Action onComplete, System.Action onClosed, System.Action onFailed, System.Action onLoaded, System.Action onOpened = null)
		{
			// The displayed ad keeps its callbacks and handlers; only this request fails.
			if (_adDisplayed){
				DDebug.Log("Show rewarded ad already displayed", DEBUG_LOG_TAG);
				if (onFailed != null)
					Loom.QueueOnMainThread(onFailed);
				return;
			}
			
			// Callbacks are stored before the checks below, so the no-internet failure still
			// reaches onFailed.
			_onRewardedComplete 	= onComplete;
			_onRewardedClosed 		= onClosed;
			_onRewardedFailed 		= onFailed;
			_onRewardedOpened 		= onOpened;
			_onRewardedLoaded 		= onLoaded;
			
			// NullRewarded drops this reference after every close or failure, so the SDK object is
			// fetched again here.
			if (_rewardedAd == null)
				_rewardedAd = RewardBasedVideoAd.Instance;
			
			if (!_rewardedEventsAdded){
				
				_rewardedAd.OnAdLoaded 				+= OnRewardedLoaded;
				_rewardedAd.OnAdFailedToLoad 		+= OnRewardedFailed;
				_rewardedAd.OnAdStarted 			+= OnRewardedOpened;
				_rewardedAd.OnAdClosed 				+= OnRewardedClosed;
				_rewardedAd.OnAdLeavingApplication 	+= OnRewardedClicked;
				
				if (!_rewardedBonusEventAdded){
					_rewardedAd.OnAdRewarded 		+= OnRewardedFinished;
					_rewardedBonusEventAdded = true;
				}
				
				_rewardedEventsAdded = true;
				
			}
			
			if (Application.internetReachability == NetworkReachability.NotReachable){
				DDebug.Log("Show rewarded failed - no internet", DEBUG_LOG_TAG);
				ShowRewardedFailed("No internet connection", _rewardedAd);
				return;
			}

			// A different ID is only logged here and is still passed to LoadAd below.
			if (!string.IsNullOrEmpty(_rewardedUnitId) && _rewardedUnitId != unitID)
				DDebug.LogError("Rewarded ad ID was already set to \""+_rewardedUnitId+"\". Its not possible to replace it with: \""+unitID+"\"", DEBUG_LOG_TAG);
			else
				_rewardedUnitId = unitID;
			
			
			// From here the slot is taken; ClearRewarded releases it through the failed, closed or
			// complete paths.
			_adDisplayed = true;
			
			// A running preload is not restarted, because its completion handler shows the ad.
			if (_isRewardedPreloading){
				DDebug.Log("Show rewarded ad - already preloading", DEBUG_LOG_TAG);
				_displayAdAfterPreloading = true;
				return;
			}
			
			// A finished preload is shown at once through the normal loaded handler.
			if (_isRewardedLoaded){
				DDebug.Log("Show rewarded ad already loaded "+_rewardedAd, DEBUG_LOG_TAG);
				OnRewardedLoaded(null,null);
				return;
			}
			
			// A fresh load starts the 60-second timeout, and OnRewardedLoaded shows the ad as soon
			// as it arrives.
			_isRewardedLoading = true;
			Loom.QueueOnMainThread(delegate {
				KillRewardedTimeout();
				_rewardedTimeoutCoroutine = StartCoroutine(RewardedTimeout());
			});
			
			DDebug.Log("Show rewarded - loading started", DEBUG_LOG_TAG);
			_rewardedAd.LoadAd(CreateAdRequest(), unitID);
			
		}
		
		
		public void PreloadRewarded(string unitID)
		{
			// Skipped while any load, preload, finished preload or displayed ad exists, and when
			// offline. The old reference and all handlers are dropped first, so only the
			// preloading handlers receive this result.
			if (_isRewardedLoading || _isRewardedPreloading || _isRewardedLoaded)
				return;
			
			if (_adDisplayed || Application.internetReachability == NetworkReachability.NotReachable)
				return;
			
			NullRewarded();
			
			_rewardedAd = RewardBasedVideoAd.Instance;
			
			if (!string.IsNullOrEmpty(_rewardedUnitId) && _rewardedUnitId != unitID)
				DDebug.LogError("Rewarded ad ID was already set to \""+_rewardedUnitId+"\". Its not possible to replace it with: \""+unitID+"\"", DEBUG_LOG_TAG);
			else
				_rewardedUnitId = unitID;
			
			
			if (!_rewardedPreloadingEventsAdded){
				_rewardedAd.OnAdLoaded 				+= OnRewardedPreloadingFinished;
				_rewardedAd.OnAdFailedToLoad 		+= OnRewardedPreloadingFailed;
				_rewardedPreloadingEventsAdded = true;
			}
			
			_isRewardedPreloading = true;

			Loom.QueueOnMainThread(delegate {
				KillRewardedTimeout();
				_rewardedTimeoutCoroutine = StartCoroutine(RewardedTimeout());
			});

			_rewardedAd.LoadAd(CreateAdRequest(), unitID);
		}
		
		
		public void KillRewardedLoading()
		{
			// Only acts while a load or preload runs: it runs the closed callback on the calling
			// thread, releases the slot, drops the ad and its handlers, and stops the timeout.
			if (_isRewardedLoading || _isRewardedPreloading)
			{
				if (_rewardedAd != null) {

					RewardClosedMainThread();
					NullRewarded();
				}
				_isRewardedLoading = _isRewardedPreloading = false;
				KillRewardedTimeout();
			}
		}
		

		/// <summary>
		/// Fetches the next ad for the same unit after a close or a reward.
		/// </summary>
		void PreloadRewardedWithCachedID(){
			
			if (string.IsNullOrEmpty(_rewardedUnitId)){
				DDebug.LogError("Rewarded ad unit ID not set for auto preloading. Should never happen", DEBUG_LOG_TAG);
				return;
			}
			
			PreloadRewarded(_rewardedUnitId);
			
		}
		
		
		void KillRewardedTimeout()
		{
			if (_rewardedTimeoutCoroutine != null)
				StopCoroutine(_rewardedTimeoutCoroutine);
			_rewardedTimeoutCoroutine = null;
		}
		
		
		/// <summary>
		/// Runs unless a finished preload, a failure or an opening cancels it first. It then
		/// reports the load as failed and resets all loading state.
		/// </summary>
		IEnumerator RewardedTimeout()
		{
			
			yield return new WaitForSeconds(REWARDED_TIMEOUT);
			
			ShowRewardedFailed("Rewarded ad loading killed after timeout", _rewardedAd);
			
			if (_rewardedAd != null)
				NullRewarded();
			
			_isRewardedLoading = _isRewardedPreloading = false;
			_displayAdAfterPreloading = false;
			
			KillRewardedTimeout();
			
		}
		
		
		/// <summary>
		/// The reward handler stays subscribed, matching _rewardedBonusEventAdded.
		/// </summary>
		void NullRewarded()
		{
			if (_rewardedAd != null){
				
				if (_rewardedEventsAdded){
					_rewardedAd.OnAdLoaded 					-= OnRewardedLoaded;
					_rewardedAd.OnAdFailedToLoad 			-= OnRewardedFailed;
					_rewardedAd.OnAdStarted 				-= OnRewardedOpened;
					_rewardedAd.OnAdClosed 					-= OnRewardedClosed;
					_rewardedAd.OnAdLeavingApplication 		-= OnRewardedClicked;
					_rewardedEventsAdded = false;
				}
				
				RemovePreloadingEvents();
				
				_rewardedAd = null;
			}
			
			_displayAdAfterPreloading = false;
		}
		
		/// <summary>
		/// Reached from a direct load, from a finished preload shown by ShowRewarded, or from a
		/// preload completion with a show pending. The loaded callback is queued and the ad is
		/// shown immediately.
		/// </summary>
		void OnRewardedLoaded(object sender, EventArgs args)
		{
			
			_isRewardedLoading = _isRewardedPreloading = false;
			
			DDebug.Log("Rewarded loaded "+_rewardedAd, DEBUG_LOG_TAG);
			
			if (_rewardedAd != null){
				
				if (_onRewardedLoaded != null)
					Loom.QueueOnMainThread(_onRewardedLoaded);
				
				_isRewardedLoaded = false;
				_rewardedAd.Show();
				
			} else {
				ShowRewardedFailed("Rewarded ad nulled before loaded", _rewardedAd);
			}
			
		}
		
		
		void OnRewardedClicked(object sender, EventArgs args)
		{
		}
		
		
		/// <summary>
		/// With a show pending, the ad is shown here only if the show handlers are not subscribed;
		/// otherwise OnRewardedLoaded fired for the same load and already shows it. Without a
		/// pending show, the result is kept as a finished preload.
		/// </summary>
		void OnRewardedPreloadingFinished(object sender, EventArgs args)
		{
			DDebug.Log("Rewarded preloading finished", DEBUG_LOG_TAG);
			
			if (_displayAdAfterPreloading){
				DDebug.Log("Play after preloading", DEBUG_LOG_TAG);
				_displayAdAfterPreloading = false;
				if (!_rewardedEventsAdded)
					OnRewardedLoaded(sender, args);
			} else {
				_isRewardedPreloading = false;
				_isRewardedLoaded = true;
				RemovePreloadingEvents();
			}

			Loom.QueueOnMainThread(KillRewardedTimeout);
		}
		
		
		void ShowRewardedFailed(string reason, RewardBasedVideoAd rewarded)
		{
			AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs(){ Message = reason };
			OnRewardedFailed(rewarded, args);
		}
		
		/// <summary>
		/// Resets every loading flag, queues the timeout cancel and the failure callback, then
		/// drops the ad and its handlers so the next request fetches it again.
		/// </summary>
		void OnRewardedFailed(object sender, AdFailedToLoadEventArgs args)
		{
			string message = args != null ? "Rewarded failed because:\n" + args.Message : "Rewarded failed but no AdFailedToLoadEventArgs object supplied";
			DDebug.LogWarning(message, DEBUG_LOG_TAG);

			_isRewardedLoading = _isRewardedPreloading = false;
			_isRewardedLoaded = false;
			
			Loom.QueueOnMainThread(KillRewardedTimeout);
			
			if (_onRewardedFailed != null){
				Loom.QueueOnMainThread(RewardedFailedMainThread);
			}
			else {
				ClearRewarded();
			}
			
			NullRewarded();
			
		}

		void RewardedFailedMainThread(){
			if (_onRewardedFailed != null)
				_onRewardedFailed();
			ClearRewarded();
		}
		
		
		/// <summary>
		/// A failure with a show pending goes through the normal failure path; otherwise the
		/// preload is abandoned without notifying anyone.
		/// </summary>
		void OnRewardedPreloadingFailed(object sender, AdFailedToLoadEventArgs args)
		{
			if (_displayAdAfterPreloading){
				OnRewardedFailed(sender, args);
				_displayAdAfterPreloading = false;
			} else {
				_isRewardedPreloading = false;
				_isRewardedLoaded = false;
				RemovePreloadingEvents();
			}
			
			Loom.QueueOnMainThread(KillRewardedTimeout);
		}
		
		
		void OnRewardedOpened(object sender, EventArgs e)
		{
			// Opening consumes any finished preload, and the main-thread handler cancels the load
			// timeout.
			_isRewardedLoaded = false;

			Loom.QueueOnMainThread(RewardedOpenedMainThread);
		}
		
		void RewardedOpenedMainThread(){

			KillRewardedTimeout();
			if (_onRewardedOpened != null)
				_onRewardedOpened();
		}
		
		/// <summary>
		/// Completion is queued to the main thread. The next preload is queued here only if the ad
		/// has already closed; while it is open, OnRewardedClosed preloads once its handler has run.
		/// </summary>
		void OnRewardedFinished(object sender, Reward e)
		{
			_isRewardedLoaded = false;

			if (_onRewardedComplete != null){
				Loom.QueueOnMainThread(RewardedCompleteMainThread);
			} else {
				ClearRewarded();
			}
			if (_rewardedAd == null)
				Loom.QueueOnMainThread(PreloadRewardedWithCachedID);
		}

		void RewardedCompleteMainThread(){

			// The complete callback is nulled here because ClearRewarded leaves it set.
			if (_onRewardedComplete != null){
				_onRewardedComplete();
				_onRewardedComplete = null;
			}

			ClearRewarded();

		}
		
		
		void OnRewardedClosed(object sender, EventArgs e)
		{
			
			_isRewardedLoaded = false;

			DDebug.Log("Rewarded closed", DEBUG_LOG_TAG);
			
			if (_onRewardedClosed != null){
				Loom.QueueOnMainThread(RewardClosedMainThread);
			}
			else {
				ClearRewarded();
			}

			// A close always ends this ad object: its handlers are dropped and a new preload is
			// queued for the kept unit ID.
			NullRewarded();
			Loom.QueueOnMainThread(PreloadRewardedWithCachedID);
		}

		/// <summary>
		/// Also called directly by KillRewardedLoading, on the caller's thread.
		/// </summary>
		void RewardClosedMainThread(){

			if (_onRewardedClosed != null) {
				_onRewardedClosed();
				_onRewardedClosed = null;
			}
			
			ClearRewarded();
			
		}
		
		
		void ClearRewarded()
		{
			// The complete and closed callbacks are left for their own handlers to null after
			// running, so a reward and a close for the same ad can both be delivered.
			_onRewardedFailed 			= null;
			_onRewardedOpened 			= null;
			_onRewardedLoaded 			= null;
			
			_adDisplayed = false;
		}
		
		void RemovePreloadingEvents()
		{
			if (_rewardedAd != null && _rewardedPreloadingEventsAdded){
				_rewardedAd.OnAdLoaded 					-= OnRewardedPreloadingFinished;
				_rewardedAd.OnAdFailedToLoad 			-= OnRewardedPreloadingFailed;
				_rewardedPreloadingEventsAdded = false;
			}
		}

		
		// -----------------------------------------------------------------------------------
		// ----------------------------- BANNERS ---------------------------------------------


		public void LoadBanner(string unitID)
		{

			// A new banner is made only when none is loading or loaded and none is meant to be
			// visible. It loads hidden at the top of the screen, and HandleBannerLoaded shows it
			// if ShowBannerAdvert was called in the meantime.
			if (_bannerHidden && !_bannerLoading && !_bannerLoaded) {

				if (_bannerView != null){
					_bannerView.OnAdLoaded -= HandleBannerLoaded;
					_bannerView.OnAdFailedToLoad -= HandleBannerFailedToLoad;
					_bannerView = null;
				}
				
				if (_bannerView == null)
					_bannerView = new BannerView(unitID, GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Top);
				_bannerView.OnAdLoaded += HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad += HandleBannerFailedToLoad;
				_bannerEventsAdded = true;
				_bannerView.LoadAd(CreateAdRequest());
				_bannerView.Hide();
				_bannerHidden = true;
				_bannerLoading = true;

				if (!_bannerEventsAdded){
					_bannerView.OnAdLoaded += HandleBannerLoaded;
					_bannerView.OnAdFailedToLoad += HandleBannerFailedToLoad;
				}
			}
		}


		public bool IsBannerLoaded(){
			return _bannerLoaded;
		}

		
		public void HandleBannerLoaded(object sender, EventArgs args){
			// Applies a show request made while the banner was still loading.
			_bannerLoaded = true;
			_bannerLoading = false;
			if (!_bannerHidden)
				_bannerView.Show();
		}
		
		public void HandleBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args){
			// A failed banner is destroyed and marked hidden, so the next Show or Hide call
			// creates and loads a new one.
			_bannerLoading = false;
			_bannerLoaded = false;
			_bannerHidden = true;
			if (_bannerView != null){
				_bannerView.OnAdLoaded -= HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad -= HandleBannerFailedToLoad;
				_bannerView.Destroy();
				_bannerView = null;
			}
		}
		
		
		public void ShowBannerAdvert(string unitID){
			
			// LoadBanner marks the banner hidden, so visibility is set afterwards; a banner still
			// loading appears when HandleBannerLoaded runs.
			if (_bannerView == null)
				LoadBanner(unitID);
			
			_bannerHidden = false;
			if (_bannerLoaded)
				_bannerView.Show();
		}
		
		
		public void HideBannerAdvert(string unitID){
			
			// With no banner yet, hiding starts a hidden load instead, so the banner is ready for
			// a later show.
			if (_bannerView != null){
				_bannerView.Hide();
				_bannerHidden = true;
			} else {
				LoadBanner(unitID);
			}
		}
		
		
		// -----------------------------------------------------------------------------------
		// -----------------------------------------------------------------------------------
		
		private AdRequest CreateAdRequest()
		{

			return new AdRequest.Builder()
				.Build();
		}



		/// <summary>
		/// Four parallel lists are kept in step by index: Add appends to all of them and Remove
		/// drops the same index from all. Lookups go by unit ID or ad object, a missing key gives
		/// null, empty, false or 0, and setters ignore it. Duplicate IDs are not checked here, but
		/// GetInterstitial only adds IDs that are not present.
		/// </summary>
		internal class CachedInterstitials {

			List<InterstitialAd> _interstitials;
			List<string> _ids;
			List<bool> _areEventsAttached;
			List<int> _numFailedLoads;
			
			public CachedInterstitials()
			{
				_interstitials = new List<InterstitialAd>();
				_ids = new List<string>();
				_areEventsAttached = new List<bool>();
				_numFailedLoads = new List<int>();
			}
			
			public void Add(string id, InterstitialAd interstitial){
				_ids.Add(id);
				_interstitials.Add(interstitial);
				_areEventsAttached.Add(false);
				_numFailedLoads.Add(0);
			}


			public bool Contain(string id){
				return _ids.Contains(id);
			}


			public string GetIDOf(InterstitialAd interstitial){
				int index = _interstitials.IndexOf(interstitial);
				if (index > -1){
					return _ids[index];
				}
				return string.Empty;
			}

			public void SetEventsAttached(string id, bool value){
				int index = _ids.IndexOf(id);
				if (index > -1){
					_areEventsAttached[index] = value;
				}
			}


			public InterstitialAd Get(string id){
				int index = _ids.IndexOf(id);
				if (index > -1){
					return _interstitials[index];
				}
				
				return null;
			}


			public bool AreEventsAttachedFor(string id){
				int index = _ids.IndexOf(id);
				if (index > -1){
					return _areEventsAttached[index];
				}

				return false;
			}


			public void Remove(InterstitialAd ad){
				// The ad is destroyed before its entry is removed, since the cache owns the
				// objects it holds.
				int index = _interstitials.IndexOf(ad);
				if (index > -1){
					_interstitials[index].Destroy();
					_ids.RemoveAt(index);
					_interstitials.RemoveAt(index);
					_areEventsAttached.RemoveAt(index);
					_numFailedLoads.RemoveAt(index);
				}
			}


			public void IncrementNumFailedLoads(InterstitialAd forAd){
				int index = _interstitials.IndexOf(forAd);
				if (index > -1){
					_numFailedLoads[index] ++;
				}
			}


			public void ResetNumFailedLoads(InterstitialAd forAd){
				SetNumFailedLoads(forAd, 0);
			}


			public void SetNumFailedLoads(InterstitialAd forAd, int value){
				int index = _interstitials.IndexOf(forAd);
				if (index > -1){
					_numFailedLoads[index] = value;
				}
			}


			public int GetNumFailedLoads(InterstitialAd forAd){
				int index = _interstitials.IndexOf(forAd);
				if (index > -1){
					return _numFailedLoads[index];
				}

				return 0;
			}


		}


	}
}
