using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh world, the example host's scenes and a data folder of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const float Frame = 1f / 60f;
    protected readonly List<string> Logs = new List<string>();
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    /// <summary>The runner holds pool threads; on a two-core machine Firebase's continuations would wait for the pool to grow.</summary>
    static GameTest() => ThreadPool.SetMinThreads(16, 16);

    protected GameTest()
    {
        Host.Reset();
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", null);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        MobileAds.ResponseSeconds = 0.5f;
        Random.InitState(7);
        Application.logMessageReceived += OnLog;
        Scenes.Register();
    }

    private void OnLog(string condition, string stackTrace, LogType type) => Logs.Add(condition);

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        Host.Reset();
        if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
    }

    protected static void Run(float seconds)
    {
        for (int i = (int)Math.Round(seconds / Frame); i > 0; i--) Host.Frame(Frame);
    }

    /// <summary>Frames until the condition holds; pool threads (Firebase's continuations) get time to run.</summary>
    protected static void RunUntil(Func<bool> condition, float maxSeconds = 10f)
    {
        for (int i = 0; !condition(); i++)
        {
            Assert.True(i * Frame < maxSeconds, "condition not reached");
            Host.Frame(Frame);
            Thread.Sleep(1);
        }
    }

    /// <summary>Boots from scene_loading as the program does, until scene_main has woken.</summary>
    protected static void Boot()
    {
        bool firebase = false;
        Action onInitialized = () => firebase = true;
        FirebaseStartup.OnInitialized += onInitialized;
        Host.LoadScene("scene_loading");
        RunUntil(() => firebase && Host.ActiveObjects.Any(o => o.name == "InGameUI"));
        FirebaseStartup.OnInitialized -= onInitialized;
    }

    protected static void Play()
    {
        Boot();
        Find("InGameUI").GetComponent<InGameUI>().Evt_PlayButton();
        Host.Frame(Frame);
    }

    protected static GameObject Find(string name) => Host.ActiveObjects.FirstOrDefault(o => o.name == name);
    protected static IEnumerable<GameObject> Tagged(string tag) => Host.ActiveObjects.Where(o => o.tag == tag);
    protected static string Text(string name) => Find(name)?.GetComponent<UnityEngine.UI.Text>().text;

    protected static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new ArgumentException(field);
    }

    protected static T Static<T>(Type type, string field) =>
        (T)type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

    /// <summary>An enemy prefab of the level assets, placed in the world.</summary>
    protected static Enemy SpawnEnemy(bool ranged, Vector3 position)
    {
        LevelScriptable level = Get<LevelScriptable[]>(EnemySpawner.Instance, "_LevelScriptables")[6];
        GameObject prefab = ranged ? Get<EnemyPercentageChance[]>(level, "_EnemyPercentages")[0].EnemyPrefab : level.DefaultEnemyPrefab;
        return UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<Enemy>();
    }

    /// <summary>The weapon pickup that enemies drop, as a prefab.</summary>
    protected static GameObject PickupPrefab() =>
        Get<GameObject>(Get<LevelScriptable[]>(EnemySpawner.Instance, "_LevelScriptables")[0].DefaultEnemyPrefab.GetComponent<Enemy>(), "_WeaponPrefab");

    protected static PlayerWeaponScriptable Pistol() => Get<PlayerWeaponScriptable>(PickupPrefab().GetComponent<Pickup>(), "_PlayerWeaponScriptable");

    /// <summary>A pickup dropped at (2, 0), as an enemy drops it.</summary>
    protected static Pickup DropPickup()
    {
        Pickup pickup = UnityEngine.Object.Instantiate(PickupPrefab(), new Vector3(2, 0), Quaternion.identity).GetComponent<Pickup>();
        pickup.Land(new Vector3(2, 0), Vector2.zero);
        return pickup;
    }

    /// <summary>Screen pixels of a world point for the scene_main camera.</summary>
    protected static Vector2 Screen(float x, float y) => new Vector2(540 + 120 * x, 960 + 120 * y);

    /// <summary>Drags the fist from where it is by the given world offsets, one frame each.</summary>
    protected static void Drag(params (float x, float y)[] steps)
    {
        Vector3 p = Fist.FistPosition;
        Vector2 screen = Screen(p.x, p.y);
        Host.SetPointer(screen, true);
        Host.Frame(Frame);
        foreach (var (x, y) in steps)
        {
            screen += new Vector2(120 * x / 1.1f, 120 * y / 1.1f);
            Host.SetPointer(screen, true);
            Host.Frame(Frame);
        }
        Host.SetPointer(screen, false);
        Host.Frame(Frame);
    }
}
