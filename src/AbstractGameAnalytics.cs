/*
 * Unity base component for game analytics that survives scene loads and, one frame after Start,
 * marks itself ready and calls the subclass's Initialize. Until then, the event helpers log an
 * error and drop the event instead of forwarding it to Firebase, Fabric Answers or AppsFlyer.
 * LogRetention uses two PlayerPrefs keys to send a day_N_opened event to all three services at
 * most once per calendar day, for the first two weeks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Galnovia.Helpers;
using Firebase.Analytics;
using UnityEngine;

public abstract class AbstractGameAnalytics : MonoBehaviour {

	
	// =======================================================

	private const string RETENTION_LAST_DATE_KEY = "GameAnalytics.RetentionLastDate";
	private const string RETENTION_DAY_KEY = "GameAnalytics.RetentionDay";


	// =======================================================

	private bool _initialized = false;
	
	// =======================================================
	

	protected abstract void Initialize();
	
	
	// =======================================================
	// =======================================================
	// =======================================================
	
	protected AbstractGameAnalytics(){

	}

	protected bool IsInitialized { get { return _initialized; } }
	
	
	// =======================================================

	private void Awake() {
		DontDestroyOnLoad(gameObject);
	}
	
	private void Start() {
		StartCoroutine(OnPluginsInitialized());
	}
	
	private IEnumerator OnPluginsInitialized()
	{
		// skip one frame to make sure all plugins are initialized
		yield return null;
		
		// Set before Initialize runs, so events the subclass logs from inside Initialize pass the
		// ready check.
		_initialized = true;
		
		Initialize();
	}
	

	/// <summary>
	/// The stored date and counter are updated even before initialization, but the three log calls
	/// then drop the event with errors.
	/// </summary>
	protected void LogRetention(){
		
		DateTime today = DateTime.Now;
		string todayStr = today.ToString("dd-MM-yyyy");
		string lastDateStr = PlayerPrefs.GetString(RETENTION_LAST_DATE_KEY, string.Empty);

		if (todayStr == lastDateStr)
			return;

		// The first recorded day only stores the date, so no event is sent for it.
		if (lastDateStr == string.Empty) {
			PlayerPrefs.SetString(RETENTION_LAST_DATE_KEY, todayStr);
			return;
		}

		DateTime lastDateObj;
		// The stored string is day-month-year, so it is read back with French culture; if parsing
		// fails the result is DateTime.MinValue and the branch below still runs.
		bool parseSucces = DateTime.TryParse(lastDateStr, new System.Globalization.CultureInfo("fr-FR", false), System.Globalization.DateTimeStyles.AssumeLocal, out lastDateObj);
		// If the clock is set back before the stored date, both keys stay unchanged.
		if (today > lastDateObj){

			PlayerPrefs.SetString(RETENTION_LAST_DATE_KEY, todayStr);

			// The counter starts at 1 for the first recorded day, so the first later day sends
			// day_2_opened; once it would reach 15, only the date is stored and nothing more is
			// logged.
			int retDay = PlayerPrefs.GetInt(RETENTION_DAY_KEY, 1);
			retDay ++;

			if (retDay > 14) // 2 weeks only
				return;

			string eventName = "day_"+retDay+"_opened";

			PlayerPrefs.SetInt(RETENTION_DAY_KEY, retDay);

			LogToFirebase(eventName);
			LogToFabric(eventName);
			LogToAppsFlyer(eventName);
		}
	}

	
	protected virtual void LogToAppsFlyer(string eventName, Dictionary<string, string> customParams = null){
		
		if (!_initialized){
			DDebug.LogError("Trying to log AppsFlyer event \"" + eventName+ "\" while Game Analytics not initialized.", string.Empty);
			return;
		}
		
		if (customParams == null)
			customParams = new Dictionary<string, string>();
		
		AppsFlyer.trackRichEvent(eventName, customParams);
	}

	
	protected virtual void LogToFirebase(string eventName, Parameter[] customParams = null){
		
		if (!_initialized){
			DDebug.LogError("Trying to log Firebase event \"" + eventName+ "\" while Game Analytics not initialized.", string.Empty);
			return;
		}
		
		if (customParams == null){
			FirebaseAnalytics.LogEvent(eventName);
		} else {
			FirebaseAnalytics.LogEvent(eventName, customParams);
		}
		
	}


	protected virtual void LogToFabric(string eventName, Dictionary<string, object> customParams = null){
		
		if (!_initialized){
			DDebug.LogError("Trying to log Fabric event \"" + eventName+ "\" while Game Analytics not initialized.", string.Empty);
			return;
		}
		
		
		Fabric.Answers.Answers.LogCustom(eventName, customParams);
	}


}
