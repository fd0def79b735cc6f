/*
 * Checks the rules under the game scenarios: weighted enemy choice and its percentage check, level
 * clamping, save-file reading, the loading-text cycle, sound settings, daily retention, fist
 * contact, ammo and pickups, sniper blocking, message replacement and the main-thread queue. Some
 * tests build their own objects and ScriptableObjects with Scenes.Set; others boot through Play.
 * LoadSave and Retention prepare the file or PlayerPrefs first, then create a fresh GameLogic or
 * analytics wrapper that reads them when it wakes.
 */
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// Builds a level with two weighted enemies, A and B, and a fallback, Default; the weights are
    /// parts of 100, and what they leave over is the default's share.
    /// </summary>
    private static LevelScriptable Level(float first, float second)
    {
        var level = ScriptableObject.CreateInstance<LevelScriptable>();
        var a = new EnemyPercentageChance();
        var b = new EnemyPercentageChance();
        Scenes.Set(a, "_EnemyPrefab", new GameObject("A"));
        Scenes.Set(a, "_Percentage", first);
        Scenes.Set(b, "_EnemyPrefab", new GameObject("B"));
        Scenes.Set(b, "_Percentage", second);
        Scenes.Set(level, "_EnemyPercentages", new[] { a, b });
        Scenes.Set(level, "_DefaultEnemyPrefab", new GameObject("Default"));
        return level;
    }

    [Fact]
    public void Level_picks_enemies_by_weight_and_falls_back_to_the_default()
    {
        LevelScriptable level = Level(30, 50);
        // Before SetCumulativePercentages has run, the level returns the default.
        Assert.Equal("Default", level.GetRandomEnemy().name);

        // With weights 30 and 50 the default keeps 20, so 4000 draws expect about 1200 A, 2000 B
        // and 800 Default; each range allows 200 either way.
        level.SetCumulativePercentages();
        var counts = Enumerable.Range(0, 4000).GroupBy(_ => level.GetRandomEnemy().name).ToDictionary(g => g.Key, g => g.Count());
        Assert.InRange(counts["A"], 1000, 1400);
        Assert.InRange(counts["B"], 1800, 2200);
        Assert.InRange(counts["Default"], 600, 1000);

        // A total of 100 is logged as wrong, with the total in the message.
        Level(60, 40).SetCumulativePercentages();
        Assert.Contains("Percentage wrong! (100)", Logs);
    }

    [Fact]
    public void Spawner_clamps_to_the_last_level_and_a_second_chance_raises_the_level_at_once()
    {
        Play();
        // Any level index past the last returns the same object as index 6.
        Assert.Same(EnemySpawner.LevelScriptables(6), EnemySpawner.LevelScriptables(40));
        Assert.Equal(0, Get<int>(EnemySpawner.Instance, "_currentLevel"));
        // A second chance clears the enemies and moves the level from 0 to 1 without waiting for
        // its start time.
        EnemySpawner.SecondChanceReset();
        Run(2 * Frame);
        Assert.Empty(Tagged("Enemy"));
        Assert.Equal(1, Get<int>(EnemySpawner.Instance, "_currentLevel"));
    }

    /// <summary>
    /// Writes batch.dat through the callback, or leaves the folder as it is when the callback is
    /// null, then wakes a new GameLogic so it reads the file.
    /// </summary>
    private PlayerData LoadSave(Action<BinaryWriter> write)
    {
        Directory.CreateDirectory(DataPath);
        if (write != null)
            using (var writer = new BinaryWriter(File.Create(Path.Combine(DataPath, "batch.dat"))))
                write(writer);
        new GameObject("GameLogic").AddComponent<GameLogic>();
        return GameLogic.PersistentData;
    }

    [Fact]
    public void Save_keeps_every_field_and_a_missing_foreign_or_broken_file_gives_defaults()
    {
        // With no file the values are defaults; the three fields set here survive a save and a
        // reload.
        PlayerData data = LoadSave(null);
        Assert.Equal(0, data._highestScore);
        data._highestScore = 5;
        data._secondChancesCount = 2;
        data._lastLoginDate = new DateTime(2026, 3, 4);
        GameLogic.SaveData();
        Host.Reset();
        data = LoadSave(null);
        Assert.Equal((5, 2, new DateTime(2026, 3, 4)), (data._highestScore, data._secondChancesCount, data._lastLoginDate));

        Host.Reset();
        // Two hand-written files that the loader does not accept both load as a best of 0 instead
        // of failing.
        Assert.Equal(0, LoadSave(w => { w.Write("PlayerData0"); w.Write(false); w.Write(1); w.Write(9); })._highestScore);
        Host.Reset();
        Assert.Equal(0, LoadSave(w => { w.Write("PlayerData1"); w.Write(false); w.Write(1); })._highestScore);
    }

    [Fact]
    public void Loading_text_starts_over_when_the_load_outlasts_its_strings()
    {
        Host.LoadScene("scene_loading");
        RunUntil(() => Find("LoadingText") != null);
        var texts = new List<string>();
        for (int i = 0; i < 5; i++)
        {
            // Frames of 0.4 s step the dots one at a time: one, two, three, then back to none.
            Host.Frame(0.4f);
            texts.Add(Text("LoadingText"));
        }
        Assert.Equal(new[] { "Loading.", "Loading..", "Loading...", "Loading", "Loading." }, texts);
    }

    [Fact]
    public void Audio_setting_is_loaded_before_the_manager_wakes_and_saved_to_disk()
    {
        // The setting is loaded before AudioManager exists, so the manager starts muted and even a
        // high-importance sound does not play.
        PlayerPrefs.SetInt("AudioManager.SoundOn", 0);
        AudioManager.LoadSettings();
        var go = new GameObject("Audio");
        AudioSource source = go.AddComponent<AudioSource>();
        Scenes.Set(go.AddComponent<AudioManager>(), "_AudioSource", source);
        AudioManager.Instance.PlaySound(new AudioClip(), SoundImportance.high, false, 0f);
        Assert.False(source.isPlaying);

        // SaveSettings writes PlayerPrefs to PlayerPrefs.json in the data folder; loading a 1
        // afterwards lets the same manager play.
        AudioManager.SaveSettings();
        Assert.Contains("\"AudioManager.SoundOn\":0", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));
        PlayerPrefs.SetInt("AudioManager.SoundOn", 1);
        AudioManager.LoadSettings();
        AudioManager.Instance.PlaySound(new AudioClip(), SoundImportance.high, false, 0f);
        Assert.True(source.isPlaying);
    }

    /// <summary>
    /// Sets the last date if one is given, sets the day count, wakes a new analytics wrapper, and
    /// returns only the retention lines it logs within two frames.
    /// </summary>
    private List<string> Retention(string lastDate, int day)
    {
        if (lastDate != null) PlayerPrefs.SetString("GameAnalytics.RetentionLastDate", lastDate);
        PlayerPrefs.SetInt("GameAnalytics.RetentionDay", day);
        Logs.Clear();
        new GameObject("Analytics").AddComponent<GameAnalyticsWrapper>();
        Run(2 * Frame);
        return Logs.Where(l => l.StartsWith("[AppsFlyer] day_")).ToList();
    }

    [Fact]
    public void Retention_counts_each_new_day_once_and_stops_after_day_14()
    {
        string today = DateTime.Now.ToString("dd-MM-yyyy"), yesterday = DateTime.Now.AddDays(-1).ToString("dd-MM-yyyy");
        // No stored date records today with no event. The same day and a future date give none.
        // Yesterday at day 13 gives day 14 once, and yesterday at day 14 gives nothing but still
        // moves the date to today and keeps 14.
        Assert.Empty(Retention(null, 1));
        Assert.Equal(today, PlayerPrefs.GetString("GameAnalytics.RetentionLastDate"));
        Assert.Empty(Retention(today, 1));
        Assert.Empty(Retention(DateTime.Now.AddDays(2).ToString("dd-MM-yyyy"), 1));
        Assert.Equal(new[] { "[AppsFlyer] day_14_opened " }, Retention(yesterday, 13));
        Assert.Empty(Retention(yesterday, 14));
        Assert.Equal(today, PlayerPrefs.GetString("GameAnalytics.RetentionLastDate"));
        Assert.Equal(14, PlayerPrefs.GetInt("GameAnalytics.RetentionDay"));
    }

    [Fact]
    public void Slow_fist_contact_does_no_damage()
    {
        Play();
        Run(2 * Frame);
        // With no drag the fist is still, so an enemy resting one unit above it takes no damage
        // and no stun.
        Enemy enemy = SpawnEnemy(false, Fist.FistPosition + new Vector3(0, 1f));
        Run(0.2f);
        Assert.Equal(2, Get<int>(enemy, "_hp"));
        Assert.Equal(0f, Get<float>(enemy, "_stunTime"));
    }

    [Fact]
    public void Fist_blocks_projectiles_and_breaks_obstacles()
    {
        Play();
        // The ranged enemy is far off and only owns a projectile placed half a unit beside the
        // fist. An obstacle is moved to the other side, and within two frames both are destroyed
        // with a block effect.
        Enemy owner = SpawnEnemy(true, new Vector3(3, 40));
        GameObject projectile = Get<GameObject>(owner, "_Projectile");
        EnemyProjectile shot = UnityEngine.Object.Instantiate(projectile, Fist.FistPosition + new Vector3(0.5f, 0), Quaternion.identity).GetComponent<EnemyProjectile>();
        shot.SetOwner(owner);
        Transform obstacle = Tagged("Obstacle").First().transform;
        obstacle.position = Fist.FistPosition + new Vector3(-0.5f, 0);
        Run(2 * Frame);
        Assert.True(shot == null);
        Assert.True(obstacle == null);
        Assert.NotNull(Find("BlockParticle(Clone)"));
    }

    [Fact]
    public void Ranged_enemy_drops_its_weapon_at_its_threshold_and_turns_melee()
    {
        Play();
        Enemy enemy = SpawnEnemy(true, Fist.FistPosition + new Vector3(0, 1f));
        // One hit on a ranged enemy leaves its 2 hp but turns it melee, hides its weapon sprite
        // and drops a pickup; it runs the damage blink, not the low-hp one.
        Drag((0, 0.2f), (0, -0.2f), (0, 0.2f));
        Assert.Equal(2, Get<int>(enemy, "_hp"));
        Assert.False(Get<bool>(enemy, "_Ranged"));
        Assert.False(Get<SpriteRenderer[]>(enemy, "_RangedWeaponSprites")[0].enabled);
        Assert.Single(Tagged("Pickup"));
        Assert.Null(Get<System.Collections.IEnumerator>(enemy, "_lastHPBlinkingCoroutine"));
        Assert.NotNull(Get<System.Collections.IEnumerator>(enemy, "_damageBlinkingCoroutine"));
    }

    [Fact]
    public void Player_counts_ammo_down_and_throws_the_weapon_out_at_zero()
    {
        Play();
        PlayerWeaponScriptable pistol = Pistol();
        // The second SetWeapon replaces the first model, which starts its timed destroy, while the
        // new model with 1 bullet keeps its timer off.
        Player.SetWeapon(pistol, 5);
        Player.SetWeapon(pistol, 1);
        GameObject[] models = Host.ActiveObjects.Where(o => o.name == "PistolModel(Clone)").ToArray();
        Assert.Equal(2, models.Length);
        Assert.True(models[0].GetComponent<DestroyAfterTime>().enabled);
        Assert.False(models[1].GetComponent<DestroyAfterTime>().enabled);

        // The single bullet is spent on a nearby enemy. At zero the weapon is dropped, the model
        // moves under Obstacles with its timer running, the laser goes, and the model is destroyed
        // within 1.1 s.
        Run(Frame);
        SpawnEnemy(false, Fist.FistPosition + new Vector3(1f, 0.5f));
        Run(2 * Frame);
        Assert.Null(Player.CurrentWeapon);
        Assert.Equal("0", Text("BulletsText"));
        Assert.True(models[1].GetComponent<DestroyAfterTime>().enabled);
        Assert.Equal("Obstacles", models[1].transform.parent.name);
        Assert.Null(Find("FistLaser"));
        Run(1.1f);
        Assert.True(models[1] == null);
    }

    [Fact]
    public void Pickup_is_collected_once_and_only_after_landing()
    {
        Play();
        Pickup pickup = DropPickup();
        // A hit before landing leaves the collider on and collects nothing; after landing, two
        // hits still give exactly one model.
        pickup.HitByFist(Fist.Instance);
        Assert.True(pickup.GetComponent<CircleCollider2D>().enabled);

        Run(1.5f);
        pickup.HitByFist(Fist.Instance);
        pickup.HitByFist(Fist.Instance);
        Run(0.7f);
        Assert.Single(Host.ActiveObjects, o => o.name == "PistolModel(Clone)");
    }

    [Fact]
    public void Sniper_shot_is_blocked_by_the_fist_in_its_way()
    {
        Play();
        // With the fist left where play put it, the laser stops at 7.4 instead of 9.5, and the
        // player survives with a block effect and a screen shake.
        Sniper.Shoot(0f, 1f, 0.5f);
        Host.Frame(Frame);
        Assert.Equal(7.4f, Find("LaserEnd").transform.localPosition.z, 1);
        Run(1.6f);
        Assert.True(Player.IsAlive);
        Assert.NotNull(Find("BlockParticle(Clone)"));
        Assert.True(Get<float>(PlayerCamera.Instance, "_screenShakeTime") > 0);
        Assert.Null(Find("SniperLaser"));
    }

    [Fact]
    public void A_new_message_replaces_the_shown_one_and_lasts_in_unscaled_time()
    {
        Play();
        GameLogic.SetTimescale(0.5f);
        Comms.YouDiedCommunicate(2f);
        Comms.WeaponComm(0.5f, "Rifle");
        Assert.Equal("Rifle", Text("CommText"));
        // Run advances 0.6 s of frames, only 0.3 s of scaled time at 0.5, so the 0.5 s message
        // being gone shows it counts unscaled time; the replaced 2 s message does not return.
        Run(0.6f);
        Assert.Null(Find("CommText"));
        Run(2f);
        Assert.Null(Find("CommText"));
    }

    [Fact]
    public async Task Loom_runs_actions_queued_from_other_threads_in_order_on_its_update()
    {
        var order = new List<int>();
        // Actions queued from a pool thread wait until Loom is initialized and a frame runs its
        // update, and then they run in queue order.
        await Task.Run(() => { Loom.QueueOnMainThread(() => order.Add(1)); Loom.QueueOnMainThread(() => order.Add(2)); });
        Assert.Empty(order);
        Loom.Initialize();
        Host.Frame(Frame);
        Assert.Equal(new[] { 1, 2 }, order);
    }
}
