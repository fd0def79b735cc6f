/*
 * Owns the persistent player data and global time control. The first instance survives scene loads
 * and loads the data from a binary file in the persistent data folder, falling back to defaults;
 * any later instance destroys itself. Static helpers change the time scale together with the
 * physics and particle steps, run the timed second-chance restart, and write the data back along
 * with the audio settings.
 */
using System.Collections;
using UnityEngine;
using System.IO;
using System;

public class GameLogic : MonoBehaviour
{
    public static GameLogic Instance;

    /// <summary>
    /// Appended to Application.persistentDataPath, so the leading slash acts as the path separator.
    /// </summary>
    private const string DATA_LOCATION = "/batch.dat";
    /// <summary>
    /// Written first and checked first on load; a file that starts with any other string is ignored
    /// and defaults are used.
    /// </summary>
    private const string DATA_FORMAT_MARKER = "PlayerData1";

    private PlayerData _persistentData;

    public static PlayerData PersistentData { get { return Instance._persistentData; } }

    /// <summary>
    /// These static getters go through Instance, so they need GameLogic's Awake to have run.
    /// </summary>
    public static bool PersistentData_NoAdsBought
    {
        get
        {
            return PersistentData._bNoAdsBought;
        }
    }

    public static int PersistentData_GamesPlayed
    {
        get
        {
            return PersistentData._gamesPlayed;
        }
    }

    public static int PersistentData_HighestScore
    {
        get
        {
            return PersistentData._highestScore;
        }
    }

    public static int PersistentData_SecondChancesCount
    {
        get
        {
            return PersistentData._secondChancesCount;
        }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            LoadData();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void ResetTimescale()
    {
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = 0.02f;
        Time.maximumParticleDeltaTime = 0.03f;
    }

    /// <summary>
    /// <para>Modifies time scale AND timestep values for smoother animations at different rates.</para>
    /// <para>newTimeScale must be >= 0. Use StopTimescale() for a timeScale of zero.</para>
    /// <para>Alternatively use ResetTimescale() to set timeScale to one.</para>
    /// </summary>
    /// <param name="newTimeScale"></param>
    public static void SetTimescale(float newTimeScale)
    {
        if (newTimeScale <= 0.0f)
        {
            Debug.LogError("Set timescale to 0! Use another function!");
            return;
        }

        Time.timeScale = newTimeScale;
        // Scaling the fixed step keeps physics steps per scaled second constant, e.g. 0.5 gives
        // fixedDeltaTime 0.01 and a particle step of 0.015.
        Time.fixedDeltaTime = 0.02f * newTimeScale;
        Time.maximumParticleDeltaTime = 0.03f * newTimeScale;
    }

    public static void StopTimescale()
    {
        Time.timeScale = 0.0f;
        Time.fixedDeltaTime = 1.0f;
        Time.maximumParticleDeltaTime = 1.0f;
    }

    public static void NewHighestScore(int killCount)
    {
        // Overwrites without comparing; InGameUI.EnemyKilled does the comparison, and the value
        // reaches disk only through SaveData.
        Instance._persistentData._highestScore = killCount;
    }

    public static void SecondChanceRestart(float delay)
    {
        Instance.StartCoroutine(Instance.SecondChanceRestartCoroutine(delay));
    }

    private IEnumerator SecondChanceRestartCoroutine(float delay)
    {
        // Changed in memory only; SaveData must run for it to persist.
        _persistentData._secondChancesCount++;

        InGameUI.SecondChancePauseTimer(true, delay.ToString("0.0"));

        Sniper.SecondChanceReset();
        EnemySpawner.SecondChanceReset();
        Player.SecondChanceReset();
        MovingRoad.SecondChanceReset();

        // One frame passes after the resets before the countdown starts.
        yield return null;

        while(delay > 0)
        {
            InGameUI.SecondChancePauseTimer(true, delay.ToString("0.0"));
            // Unscaled time lets the countdown run while the time scale is zero; e.g. delay 2.0
            // first shows "2.0", then falls each frame until it reaches zero or below.
            delay -= Time.unscaledDeltaTime;
            yield return null;
        }

        InGameUI.SecondChancePauseTimer(false, "0.0");

        // Time resumes only once the countdown has ended.
        GameLogic.ResetTimescale();
    }

    public static void SaveData()
    {
        using FileStream file = File.Create(Application.persistentDataPath + DATA_LOCATION);
        BinaryWriter writer = new BinaryWriter(file);
        PlayerData data = Instance._persistentData;
        // BinaryWriter writes the marker with a length prefix, then the fields in a fixed order
        // that LoadData reads back exactly; changing one side means changing the other.
        writer.Write(DATA_FORMAT_MARKER);
        writer.Write(data._bNoAdsBought);
        writer.Write(data._gamesPlayed);
        writer.Write(data._highestScore);
        writer.Write(data._enemiesKilled);
        writer.Write(data._bulletsShot);
        // ToBinary keeps the DateTime kind, so FromBinary restores it.
        writer.Write(data._lastLoginDate.ToBinary());
        writer.Write(data._secondChancesCount);
        writer.Flush();
        file.Close();

        AudioManager.SaveSettings();
    }

    private void LoadData()
    {
        if (File.Exists(Application.persistentDataPath + DATA_LOCATION))
        {
            FileStream file = File.Open(Application.persistentDataPath + DATA_LOCATION, FileMode.Open);
            try
            {
                BinaryReader reader = new BinaryReader(file);
                if (reader.ReadString() == DATA_FORMAT_MARKER)
                {
                    _persistentData = new PlayerData();
                    _persistentData._bNoAdsBought = reader.ReadBoolean();
                    _persistentData._gamesPlayed = reader.ReadInt32();
                    _persistentData._highestScore = reader.ReadInt32();
                    _persistentData._enemiesKilled = reader.ReadInt32();
                    _persistentData._bulletsShot = reader.ReadInt32();
                    _persistentData._lastLoginDate = DateTime.FromBinary(reader.ReadInt64());
                    _persistentData._secondChancesCount = reader.ReadInt32();
                }
                else
                {
                    ResetData();
                }
            }
            catch (IOException)
            {
                // A truncated file throws EndOfStreamException, which is an IOException, so it
                // also ends up with defaults.
                ResetData();
            }
            catch (FormatException)
            {
                ResetData();
            }
            catch (ArgumentException)
            {
                ResetData();
            }
            finally
            {
                file.Close();
            }
        }
        else
        {
            ResetData();
        }

        // Audio settings load whether or not the data file was read.
        AudioManager.LoadSettings();
    }

    private void ResetData()
    {
        // _enemiesKilled and _bulletsShot are not set here and keep the int default of zero.
        _persistentData = new PlayerData();
        _persistentData._bNoAdsBought = false;
        _persistentData._gamesPlayed = 0;
        _persistentData._highestScore = 0;
        _persistentData._lastLoginDate = DateTime.MinValue;
        _persistentData._secondChancesCount = 0;
    }
}
