/*
 * Spawns enemies near the player and steps through difficulty levels over time. Level data comes
 * from LevelScriptable assets, whose start times may be overridden from Firebase Remote Config in
 * Start. A level-up coroutine raises _currentLevel at each level's start time and replaces the
 * sniper coroutine, while Update spawns a random enemy from the current level whenever the spawn
 * timer runs out. Spawned enemies go in a list that they leave on death and that SecondChanceReset
 * clears before restarting the level-up coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public static EnemySpawner Instance;

    [SerializeField] Transform _RotationTransform;
    [SerializeField] Transform _DistanceTransform;
    [SerializeField] Transform _SpawnerTransform;
    [SerializeField] float _SpawnDistance = 10;
    [SerializeField] LevelScriptable[] _LevelScriptables;
    float _spawnTimer;
    int _currentLevel;
    List<Enemy> _currentEnemies;
    IEnumerator _sniperDelayCoroutine;
    IEnumerator _levelUpCoroutine;

    /// <summary>
    /// An index past the end returns the last level, so the final level's data keeps being used;
    /// with 7 levels, index 9 returns element 6.
    /// </summary>
    public static LevelScriptable LevelScriptables(int index)
    {
        if (index >= Instance._LevelScriptables.Length)
            return Instance._LevelScriptables[Instance._LevelScriptables.Length - 1];

        return Instance._LevelScriptables[index];
    }

    public static LevelScriptable CurrentLevelScriptable
    {
        get { return LevelScriptables(Instance._currentLevel); }
    }

    void Awake()
    {
        // Set in Awake so the static helpers and other objects' Start methods can reach it.
        Instance = this;
        _currentEnemies = new List<Enemy>();

        for (int i = 0; i < _LevelScriptables.Length; ++i)
        {
            // Cumulative percentages are computed before any spawn picks a random enemy.
            _LevelScriptables[i].SetCumulativePercentages();
        }
    }

    private void Start()
    {
        // Runs before the level-up coroutine is created, because that reads level 1's start time.
        LoadRemoteConfig();

        transform.position = Player.PlayerPosition;

        var position = _DistanceTransform.localPosition;
        position.y = _SpawnDistance;
        _DistanceTransform.localPosition = position;

        // Level 0 is active from the start; the first wait lasts until level 1's TimeToStartLevel.
        _levelUpCoroutine = LevelUpCoroutine(LevelScriptables(1).TimeToStartLevel);
        StartCoroutine(_levelUpCoroutine);
    }

    /// <summary>
    /// Each pass raises the level, resets the spawn timer to that level's first spawn time and
    /// replaces the sniper routine, then waits out the gap between this level's start time and the
    /// next one's; start times 30 and 75 give a 45-second wait. It ends after entering the last
    /// level.
    /// </summary>
    IEnumerator LevelUpCoroutine(float firstDelay)
    {
        yield return new WaitForSeconds(firstDelay);

        while (true)
        {
            _currentLevel += 1;
            _spawnTimer = CurrentLevelScriptable.FirstSpawnTime;
            // The old sniper routine is stopped even when the new level has none, so a previous
            // level's sniper does not carry over.
            if (_sniperDelayCoroutine != null)
                StopCoroutine(_sniperDelayCoroutine);
            if (CurrentLevelScriptable.HasSniper)
            {
                _sniperDelayCoroutine = SniperDelayCoroutine(CurrentLevelScriptable.FirstSniperTime, Random.Range(CurrentLevelScriptable.SniperCooldownTimeMin, CurrentLevelScriptable.SniperCooldownTimeMax));
                StartCoroutine(_sniperDelayCoroutine);
            }

            if (_currentLevel < Instance._LevelScriptables.Length - 1)
            {
                yield return new WaitForSeconds(LevelScriptables(_currentLevel + 1).TimeToStartLevel - LevelScriptables(_currentLevel).TimeToStartLevel);
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// The cooldown is rolled once per level, when the routine is created; position, charge time
    /// and delay are read from the current level on each shot.
    /// </summary>
    IEnumerator SniperDelayCoroutine(float firstDelay, float cooldown)
    {
        yield return new WaitForSeconds(firstDelay);

        while (true)
        {
            yield return null;
            Sniper.Shoot(Random.Range(CurrentLevelScriptable.SniperPositionRotationMin, CurrentLevelScriptable.SniperPositionRotationMax),
                Random.Range(CurrentLevelScriptable.SniperChargeTimeMin, CurrentLevelScriptable.SniperChargeTimeMax), CurrentLevelScriptable.SniperDelayBeforeShot);
            yield return new WaitForSeconds(cooldown);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The timer starts at zero, so level 0 spawns its first enemy on the first frame.
        _spawnTimer -= Time.deltaTime;

        if (_spawnTimer <= 0)
        {
            // Resetting to identity before Rotate makes the rolled angle absolute rather than
            // added to the previous spawn's angle.
            _RotationTransform.localRotation = Quaternion.identity;
            _RotationTransform.Rotate(0f, 0f, Random.Range(CurrentLevelScriptable.SpawnRotMin, CurrentLevelScriptable.SpawnRotMax));

            GameObject randomPrefab = CurrentLevelScriptable.GetRandomEnemy();
            Enemy enemy = Instantiate(randomPrefab, _SpawnerTransform.position, Quaternion.identity).GetComponent<Enemy>();
            // Replaces the "(Clone)" suffix Unity gives instances with the prefab's plain name.
            enemy.name = randomPrefab.name;
            _currentEnemies.Add(enemy);

            _spawnTimer = CurrentLevelScriptable.RespawnTime;
        }
    }

    public static void DestroyedEnemy(Enemy destroyedEnemy)
    {
        Instance._currentEnemies.Remove(destroyedEnemy);
    }

    /// <summary>
    /// Destroys every tracked enemy that still exists (Unity's null check skips destroyed ones),
    /// empties the list and restarts level progression without the initial wait.
    /// </summary>
    public static void SecondChanceReset()
    {
        for (int i = 0; i < Instance._currentEnemies.Count; ++i)
        {
            if (Instance._currentEnemies[i] != null)
                GameObject.Destroy(Instance._currentEnemies[i].gameObject);
        }
        Instance._currentEnemies.Clear();

        if (Instance._levelUpCoroutine != null)
            Instance.StopCoroutine(Instance._levelUpCoroutine);

        Instance._levelUpCoroutine = Instance.LevelUpCoroutine(0);
        Instance.StartCoroutine(Instance._levelUpCoroutine);
    }

    void LoadRemoteConfig()
    {
        // Overrides apply only when the flag reads exactly "true"; otherwise the asset values
        // stay.
        if (FirebaseRemoteConfig.GetConfigValue("remoteConfig_enabled").StringValue != "true")
            return;

        // Values are truncated to whole seconds, and indexes 1 to 6 are written, so at least seven
        // level assets are needed.
        Instance._LevelScriptables[1].SetStartTime((int)FirebaseRemoteConfig.GetConfigValue("Level_1_TimeToStart").DoubleValue);
        Instance._LevelScriptables[2].SetStartTime((int)FirebaseRemoteConfig.GetConfigValue("Level_2_TimeToStart").DoubleValue);
        Instance._LevelScriptables[3].SetStartTime((int)FirebaseRemoteConfig.GetConfigValue("Level_3_TimeToStart").DoubleValue);
        Instance._LevelScriptables[4].SetStartTime((int)FirebaseRemoteConfig.GetConfigValue("Level_4_TimeToStart").DoubleValue);
        Instance._LevelScriptables[5].SetStartTime((int)FirebaseRemoteConfig.GetConfigValue("Level_5_TimeToStart").DoubleValue);
        Instance._LevelScriptables[6].SetStartTime((int)FirebaseRemoteConfig.GetConfigValue("Level_6_TimeToStart").DoubleValue);
    }
}
