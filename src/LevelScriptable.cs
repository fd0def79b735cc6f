/*
 * Defines a level asset that holds enemy spawn timing and rotation range, a weighted enemy choice
 * and sniper settings. Each EnemyPercentageChance pairs a prefab with a weight and a running
 * total. SetCumulativePercentages fills those totals, and GetRandomEnemy uses them to pick a
 * prefab, falling back to a default.
 */
using System;
using UnityEngine;


[Serializable]
public class EnemyPercentageChance
{
    [SerializeField] private GameObject _EnemyPrefab;
    [SerializeField] private float _Percentage = 1.0f;

    /// <summary>
    /// Not serialized, so it stays zero until SetCumulativePercentages runs on this asset.
    /// </summary>
    private float _percentageCumulative;

    public GameObject EnemyPrefab { get { return _EnemyPrefab; } }
    public float Percentage { get { return _Percentage; } }
    public float PercentageCumulative { get { return _percentageCumulative; } }

    public void SetPercentageCumulative(float perc) { _percentageCumulative = perc; }
}

[CreateAssetMenu(fileName = "New Level Scriptable", menuName = "DeathPunch/Levels/Level", order = 101)]
public class LevelScriptable : ScriptableObject
{
    [SerializeField] private float _FirstSpawnTime = 1.0f;
    [SerializeField] private float _RespawnTime = 1.0f;
    [SerializeField] private float _SpawnRotMin;
    [SerializeField] private float _SpawnRotMax;
    [SerializeField] private float _TimeToStartLevel;
    [SerializeField] private EnemyPercentageChance[] _EnemyPercentages;
    [SerializeField] private GameObject _DefaultEnemyPrefab;

    [Header("Sniper")]
    [SerializeField] private bool _HasSniper = false;
    [SerializeField] private float _FirstSniperTime = 45.0f;
    [SerializeField] private float _SniperCooldownTimeMin = 10.0f;
    [SerializeField] private float _SniperCooldownTimeMax = 15.0f;
    [SerializeField] private float _SniperPositionRotationMin = -60.0f;
    [SerializeField] private float _SniperPositionRotationMax = 60.0f;
    [SerializeField] private float _SniperChargeTimeMin = 1.0f;
    [SerializeField] private float _SniperChargeTimeMax = 1.5f;
    [SerializeField] private float _SniperDelayBeforeShot = 0.5f;

    public float FirstSpawnTime { get { return _FirstSpawnTime; } }
    public float RespawnTime { get { return _RespawnTime; } }
    public float SpawnRotMin { get { return _SpawnRotMin; } }
    public float SpawnRotMax { get { return _SpawnRotMax; } }
    public float TimeToStartLevel { get { return _TimeToStartLevel; } }
    public GameObject DefaultEnemyPrefab { get { return _DefaultEnemyPrefab; } }

    public bool HasSniper { get { return _HasSniper; } }
    public float FirstSniperTime { get { return _FirstSniperTime; } }
    public float SniperCooldownTimeMin { get { return _SniperCooldownTimeMin; } }
    public float SniperCooldownTimeMax { get { return _SniperCooldownTimeMax; } }
    public float SniperPositionRotationMin { get { return _SniperPositionRotationMin; } }
    public float SniperPositionRotationMax { get { return _SniperPositionRotationMax; } }
    public float SniperChargeTimeMin { get { return _SniperChargeTimeMin; } }
    public float SniperChargeTimeMax { get { return _SniperChargeTimeMax; } }
    public float SniperDelayBeforeShot { get { return _SniperDelayBeforeShot; } }

    /// <summary>
    /// Must run before GetRandomEnemy, or every total stays zero and the default prefab is always
    /// returned. Example: weights 30 and 20 give totals 30 and 50.
    /// </summary>
    public void SetCumulativePercentages()
    {
        float cumulative = 0.0f;

        for (int i = 0; i < _EnemyPercentages.Length; ++i)
        {
            cumulative += _EnemyPercentages[i].Percentage;
            _EnemyPercentages[i].SetPercentageCumulative(cumulative);
        }

        // GetRandomEnemy draws from 0 to 100 and gives the share above the last total to the
        // default prefab; a total of 100 or more logs an error.
        if (cumulative >= 100)
            Debug.LogError("Percentage wrong! (" + cumulative + ")");
    }

    public GameObject GetRandomEnemy()
    {
        float rand = UnityEngine.Random.Range(0.0f, 100.0f);

        GameObject prefab = DefaultEnemyPrefab;
        
        // Search array for correct value
        for (int i = 0; i < _EnemyPercentages.Length; ++i)
        {
            // The first entry whose total exceeds the draw wins: with totals 30 and 50, a draw of
            // 42 picks the second and 70 falls through to the default.
            if (rand < _EnemyPercentages[i].PercentageCumulative)
            {
                prefab = _EnemyPercentages[i].EnemyPrefab;
                break;
            }
        }

        return prefab;
    }

    public void SetStartTime(float newTime)
    {
        // Changes the asset's own field, so every reader of this asset sees the new start time.
        _TimeToStartLevel = newTime;
    }
}
