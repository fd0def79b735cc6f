using System.Collections.Generic;
using Firebase.Analytics;

public class GameAnalyticsWrapper : AbstractGameAnalytics
{
    public static GameAnalyticsWrapper Instance;

    /// <summary>
    /// Awake belongs to the base, so the instance is set here.
    /// </summary>
    private void OnEnable()
    {
        Instance = this;
    }

    protected override void Initialize()
    {
        LogRetention();
    }

    public static void Event_StartGame()
    {
        Instance.LogEverywhere("start_game");
    }

    public static void Event_Ad_InterstitialOpen()
    {
        Instance.LogEverywhere("ad_interstitial_open");
    }

    public static void Event_Death(float timeAlive, int kills, string killer)
    {
        Instance.LogToFirebase("death", new Parameter[] { new Parameter("time_alive", timeAlive), new Parameter("kills", kills), new Parameter("killer", killer) });
        Instance.LogToFabric("death", new Dictionary<string, object> { { "time_alive", timeAlive }, { "kills", kills }, { "killer", killer } });
        Instance.LogToAppsFlyer("death", new Dictionary<string, string> { { "time_alive", timeAlive.ToString() }, { "kills", kills.ToString() }, { "killer", killer } });
    }

    private void LogEverywhere(string eventName)
    {
        LogToFirebase(eventName);
        LogToFabric(eventName);
        LogToAppsFlyer(eventName);
    }
}
