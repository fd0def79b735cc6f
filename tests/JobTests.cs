/*
 * Drives the full game through its scenes, one scenario per test. Each boots through the GameTest
 * helpers and acts through the entry points that UI and input use: button events, fist drags and
 * static game calls. It then checks the resulting objects, text, time scale, saved files and log
 * lines. Remote configuration comes from a key=value file written under the test's data folder and
 * named in FIREBASE_REMOTE_CONFIG_FILE before the loading scene starts. Time moves only through
 * Run, RunUntil and Host.Frame. Private state is read by field name through Get, so renaming those
 * fields breaks these tests.
 */
using Galnovia.Ads;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test a job of shared/jobs.md, through the scenes that the example host builds.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void Job01_Boot_loads_main_fades_the_loading_screen_and_starts_firebase()
    {
        // The file must exist and the variable must be set before scene_loading loads, because
        // Firebase starts during boot; remoteConfig_enabled is the value the later RunUntil waits
        // for.
        string config = Path.Combine(DataPath, "config.txt");
        Directory.CreateDirectory(DataPath);
        File.WriteAllText(config, "remoteConfig_enabled=true\nLevel_1_TimeToStart=12\n");
        Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", config);
        bool initialized = false;
        Action onInitialized = () => initialized = true;
        // The handler is removed in finally so that a failed assertion does not leave it attached
        // to the static event for the next test.
        FirebaseStartup.OnInitialized += onInitialized;
        try
        {
            Host.LoadScene("scene_loading");
            // Two frames let the loading scene's objects wake and fill their texts before they are
            // read.
            Run(2 * Frame);
            Assert.Equal("Loading", Text("LoadingText"));
            Assert.Equal("v1.0", Text("VersionText"));
            Image bar = Find("LoadingBar").GetComponent<Image>();
            CanvasGroup group = Find("LoadingScreen").GetComponent<CanvasGroup>();
            // Once scene_main has produced InGameUI the bar must be full; 0.3 s more is the time
            // allowed for the screen to fade to zero alpha and stop blocking raycasts.
            RunUntil(() => Find("InGameUI") != null);
            Assert.Equal(1f, bar.fillAmount);
            Run(0.3f);
            Assert.Equal(0f, group.alpha);
            Assert.False(group.blocksRaycasts);

            // Firebase continuations run on pool threads, so RunUntil sleeps between frames until
            // both the flag and the fetched value arrive; Level_1_TimeToStart then reads back 12
            // from the file.
            RunUntil(() => initialized && FirebaseRemoteConfig.GetConfigValue("remoteConfig_enabled").StringValue == "true");
            Assert.True(FirebaseStartup.IsFirebaseInitialized());
            Assert.Equal(12, FirebaseRemoteConfig.GetConfigValue("Level_1_TimeToStart").DoubleValue);
            Assert.Contains("[Firebase] start_game", Logs);

            // The faded loading screen is only removed once play starts.
            Find("InGameUI").GetComponent<InGameUI>().Evt_PlayButton();
            Run(0.3f);
            Assert.Null(Find("LoadingScreen"));
        }
        finally
        {
            FirebaseStartup.OnInitialized -= onInitialized;
        }
    }

    [Fact]
    public void Job02_Start_shows_the_saved_best_and_play_unfreezes_time()
    {
        // Saving a best of 7, then resetting and booting again, checks that the score is read back
        // from disk rather than kept in memory; Register follows Reset just as in the GameTest
        // constructor.
        Boot();
        GameLogic.NewHighestScore(7);
        GameLogic.SaveData();
        Host.Reset();
        Scenes.Register();
        Boot();

        Assert.Equal("BEST: 7", Text("HighScoreText"));
        Assert.NotNull(Find("PlayButton"));
        // Before play the game sits at time scale 0 with no fist.
        Assert.Equal(0f, Time.timeScale);
        Assert.Null(Find("Fist"));

        Find("InGameUI").GetComponent<InGameUI>().Evt_PlayButton();
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(Find("PlayButton"));
        Assert.NotNull(Find("Fist"));
        Assert.NotNull(Find("EnemySpawner"));
    }

    [Fact]
    public void Job03_Fist_follows_the_drag_within_its_borders_facing_away_from_the_player()
    {
        Play();
        // Each step moves the fist by world units; the assertions expect it to end one unit right
        // of and one unit above where it started.
        Drag((1f, 0f), (0f, 1f));
        Assert.Equal(1f, Fist.FistPosition.x, 2);
        Assert.Equal(-2f, Fist.FistPosition.y, 2);

        // A 10-unit drag to the right stops at x = 4, the border the fist is held within.
        Drag((10f, 0f));
        Assert.Equal(4f, Fist.FistPosition.x, 2);

        Vector3 away = (Fist.FistPosition - Player.PlayerPosition).normalized;
        // The fist's appearance faces along the line from the player out to the fist.
        Assert.True(Vector3.Dot(Get<Transform>(Fist.Instance, "_Appearance").forward, away) > 0.99f);
    }

    [Fact]
    public void Job04_Punches_stun_blink_and_kill_a_spawned_enemy()
    {
        Play();
        // Waits for the spawner's first enemy, then puts it one unit above the fist so that an up,
        // down, up swing hits it.
        RunUntil(() => Get<List<Enemy>>(EnemySpawner.Instance, "_currentEnemies").Count == 1);
        Enemy enemy = Get<List<Enemy>>(EnemySpawner.Instance, "_currentEnemies")[0];
        SpriteRenderer sprite = Get<SpriteRenderer[]>(enemy, "_SpritesBlinkingSpriteRenderers")[0];

        enemy.transform.position = Fist.FistPosition + new Vector3(0, 1f);
        // One hit leaves 1 hp, a stun, an upward knock-back and the low-hp blink, whose tint
        // changes the green channel.
        Drag((0, 0.2f), (0, -0.2f), (0, 0.2f));
        Assert.Equal(1, Get<int>(enemy, "_hp"));
        Assert.True(Get<float>(enemy, "_stunTime") > 0);
        Assert.True(enemy.GetComponent<Rigidbody2D>().velocity.y > 0);
        Assert.NotNull(Get<System.Collections.IEnumerator>(enemy, "_lastHPBlinkingCoroutine"));
        Assert.NotEqual(Color.white.g, sprite.color.g);

        // After 1.5 s, the same swing again kills it: the enemy is destroyed, leaves a body, drops
        // out of the spawner's list, and the kill counter reads 1.
        Run(1.5f);
        enemy.transform.position = Fist.FistPosition + new Vector3(0, 1f);
        Drag((0, 0.2f), (0, -0.2f), (0, 0.2f));
        Assert.True(enemy == null);
        Assert.NotNull(Find("DeadBody(Clone)"));
        Assert.Empty(Get<List<Enemy>>(EnemySpawner.Instance, "_currentEnemies"));
        Assert.Equal("1", Text("KillsText"));
    }

    [Fact]
    public void Job05_Enemies_patrol_charge_shoot_in_range_and_drift_down_after_death()
    {
        Play();
        // Three enemies at (3, 6), (4, 0) and (-3, -5): after two frames the far one drifts
        // straight down at speed 1, the near one heads for the player at 1.5, and the ranged one
        // stands still.
        Enemy far = SpawnEnemy(false, new Vector3(3, 6));
        Enemy near = SpawnEnemy(false, new Vector3(4, 0));
        Enemy ranged = SpawnEnemy(true, new Vector3(-3, -5));
        Run(2 * Frame);
        Assert.Equal(new Vector2(0, -1), far.GetComponent<Rigidbody2D>().velocity);
        Vector2 toPlayer = ((Vector2)(Player.PlayerPosition - near.transform.position)).normalized * 1.5f;
        Assert.Equal(toPlayer.x, near.GetComponent<Rigidbody2D>().velocity.x, 2);
        Assert.Equal(Vector2.zero, ranged.GetComponent<Rigidbody2D>().velocity);
        Assert.Empty(Tagged("Projectile"));

        // Within 2.5 s the ranged enemy fires exactly one projectile, and that projectile records
        // it as its owner.
        Run(2.5f);
        EnemyProjectile shot = Tagged("Projectile").Single().GetComponent<EnemyProjectile>();
        Assert.Same(ranged, shot.Owner);

        // Once the player is dead, even the charging enemy falls back to drifting down at speed 1.
        Player.KillMeStatic("test");
        Run(2 * Frame);
        Assert.Equal(new Vector2(0, -1), near.GetComponent<Rigidbody2D>().velocity);
    }

    [Fact]
    public void Job06_Spawner_spawns_around_the_player_and_levels_follow_remote_config()
    {
        string config = Path.Combine(DataPath, "config.txt");
        Directory.CreateDirectory(DataPath);
        // Start times are counted from play: at 2.1 s the level index is 1, and by 4.1 s the
        // values 2, 3 and 4 have all passed, so it is 3; 100 and above keep later levels out of
        // reach.
        File.WriteAllText(config, "remoteConfig_enabled=true\nLevel_1_TimeToStart=2\nLevel_2_TimeToStart=3\nLevel_3_TimeToStart=4\n" +
            "Level_4_TimeToStart=100\nLevel_5_TimeToStart=200\nLevel_6_TimeToStart=300\n");
        Environment.SetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE", config);
        Boot();
        RunUntil(() => FirebaseRemoteConfig.GetConfigValue("remoteConfig_enabled").StringValue == "true");
        Find("InGameUI").GetComponent<InGameUI>().Evt_PlayButton();

        // One frame after play the first enemy spawns: a melee one, 13 units from the player.
        Host.Frame(Frame);
        Enemy first = Tagged("Enemy").Single().GetComponent<Enemy>();
        Assert.Equal("MeleeEnemy", first.name);
        Assert.Equal(13f, Vector3.Distance(first.transform.position, Player.PlayerPosition), 1);
        Assert.Equal(0, Get<int>(EnemySpawner.Instance, "_currentLevel"));

        Run(2.1f);
        Assert.Equal(1, Get<int>(EnemySpawner.Instance, "_currentLevel"));
        Run(2f);
        Assert.Equal(3, Get<int>(EnemySpawner.Instance, "_currentLevel"));
        // No sniper laser yet at level index 3; it appears within the next 5.1 s.
        Assert.Null(Find("SniperLaser"));
        Run(5.1f);
        Assert.NotNull(Find("SniperLaser"));
    }

    [Fact]
    public void Job07_Sniper_aims_for_the_charge_time_then_kills_the_player()
    {
        Play();
        // The fist is dragged three units right, so the laser reaches its full 9.5 length; with
        // the fist left in place it stops at 7.4, as the sniper-block rule test shows.
        Drag((3f, 0f));
        Sniper.Shoot(0f, 2f, 0.5f);
        Host.Frame(Frame);
        Animator laser = Find("SniperLaser").GetComponent<Animator>();
        Assert.Equal(0.5f, laser.GetFloat(Animator.StringToHash("AimingSpeed")));
        Assert.Equal(9.5f, Find("LaserEnd").transform.localPosition.z, 1);

        // The player survives 2.3 s of aiming and is dead by 2.7 s, and the death log names the
        // sniper as killer.
        Run(2.3f);
        Assert.True(Player.IsAlive);
        Run(0.4f);
        Assert.False(Player.IsAlive);
        Assert.Null(Find("SniperLaser"));
        Assert.Contains(Logs, l => l.Contains("killer=Sniper shot"));
    }

    [Fact]
    public void Job08_A_dropped_weapon_is_collected_and_shoots_enemies_in_the_laser()
    {
        Play();
        // The dropped pickup is reparented under Obstacles, and within 1.5 s it has landed and
        // stopped.
        Pickup pickup = DropPickup();
        Assert.Equal(Find("Obstacles").transform, pickup.transform.parent);
        Run(1.5f);
        Assert.Equal(Vector2.zero, pickup.GetComponent<Rigidbody2D>().velocity);

        // Putting the pickup on the fist collects it within 0.7 s; the pistol comes with 10
        // bullets, a model and a laser from the fist.
        pickup.transform.position = Fist.FistPosition;
        Run(0.7f);
        Assert.True(pickup == null);
        Assert.Equal("Pistol", Player.CurrentWeapon.WeaponName);
        Assert.Equal("Pistol", Text("CommText"));
        Assert.Equal("10", Text("BulletsText"));
        Assert.NotNull(Find("PistolModel(Clone)"));
        Assert.NotNull(Find("FistLaser"));

        // An enemy 1 right of and 0.5 above the fist is shot with no input: one shot in two frames
        // leaves 1 hp and 9 bullets, and a second within 0.35 s kills it and leaves 8.
        Enemy target = SpawnEnemy(false, Fist.FistPosition + new Vector3(1f, 0.5f));
        Run(2 * Frame);
        Assert.Equal(1, Get<int>(target, "_hp"));
        Assert.Equal("9", Text("BulletsText"));
        Assert.Contains(Host.ActiveObjects, o => o.name == "PistolTracer(Clone)");
        Run(0.35f);
        Assert.True(target == null);
        Assert.Equal("8", Text("BulletsText"));
    }

    [Fact]
    public void Job09_Death_by_contact_slows_time_saves_and_opens_the_lost_game_panel()
    {
        Play();
        // A melee enemy half a unit from the player kills the player by contact within two frames.
        SpawnEnemy(false, Player.PlayerPosition + new Vector3(0, 0.5f));
        Run(2 * Frame);
        Assert.False(Player.IsAlive);
        Assert.Equal("YOU DIED", Text("CommText"));
        // Death halves time, stops the road and writes batch.dat; the panel waits about 2 s, and
        // then time stops.
        Assert.Equal(0.5f, Time.timeScale);
        Assert.False(Get<bool>(MovingRoad.Instance, "_roadOn"));
        Assert.True(File.Exists(Path.Combine(DataPath, "batch.dat")));
        Assert.Contains(Logs, l => l.StartsWith("[Firebase] death") && l.Contains("killer=MeleeEnemy"));
        Assert.Null(Find("Panel"));

        Run(2.1f);
        Assert.NotNull(Find("Panel"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Job10_Second_chance_through_a_rewarded_ad_restarts_the_run()
    {
        Play();
        Assert.NotEmpty(Tagged("Enemy"));
        Player.KillMeStatic("test");
        // 2.2 s after death the panel is up and the heartbeat clip plays.
        Run(2.2f);
        AudioSource audio = Find("AudioManager").GetComponent<AudioSource>();
        Assert.True(audio.isPlaying);
        Assert.Equal("HeartBeat", audio.clip.name);

        // The rewarded ad runs during the 1.6 s wait. Afterwards the panel is gone, the
        // second-chance count is 1, enemies are cleared and the road runs, while time is held at 0
        // behind a countdown that ends within 3.1 s.
        Find("LostGamePanel").GetComponent<LostGamePanel>().Evt_SecondChanceButton();
        Run(1.6f);
        Assert.Null(Find("Panel"));
        Assert.Equal(1, GameLogic.PersistentData_SecondChancesCount);
        Assert.True(Player.IsAlive);
        Assert.Empty(Tagged("Enemy"));
        Assert.True(Get<bool>(MovingRoad.Instance, "_roadOn"));
        Assert.NotNull(Find("SecondChanceTimer"));
        Assert.Equal(0f, Time.timeScale);
        Run(3.1f);
        Assert.Null(Find("SecondChanceTimer"));
        Assert.Equal(1f, Time.timeScale);

        InGameUI before = InGameUI.Instance;
        // Clearing the logs limits the last check to the second death. After a used second chance
        // that death reloads the scene, so InGameUI is a new instance, and no interstitial is
        // attempted.
        Logs.Clear();
        Player.KillMeStatic("test");
        Run(2.2f);
        Assert.NotSame(before, InGameUI.Instance);
        Assert.NotNull(Find("PlayButton"));
        Assert.DoesNotContain(Logs, l => l.Contains("ShowInterstitial") || l.Contains("Interstitial failed"));
    }

    [Fact]
    public void Job11_A_reload_without_second_chance_shows_an_interstitial_with_time_stopped()
    {
        // Two declined deaths: the first run starts from Play, the second from the reloaded
        // scene's PlayButton. Each decline resets kills to 0 with time stopped, and the
        // interstitial log is checked only after both.
        for (int run = 0; run < 2; run++)
        {
            if (run == 0) Play();
            else Find("InGameUI").GetComponent<InGameUI>().Evt_PlayButton();
            InGameUI.EnemyKilled();
            Player.KillMeStatic("test");
            Run(2.2f);
            Find("LostGamePanel").GetComponent<LostGamePanel>().Evt_DeclineButton();
            Assert.Equal("0", Text("KillsText"));
            Assert.Equal(0f, Time.timeScale);
            Run(0.1f);
        }
        Assert.Contains(Logs, l => l.Contains("showing interstitial"));
        // Within 0.5 s more the interstitial has opened, and time stays stopped while it shows.
        Run(0.5f);
        Assert.Contains("[Firebase] ad_interstitial_open", Logs);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void Job12_Kills_raise_the_best_once_and_the_save_file_keeps_it()
    {
        Play();
        // The first kill beats a best of 0 and shows the message; by 1.1 s it is gone, and the
        // second kill raises the best to 2 without showing it again.
        InGameUI.EnemyKilled();
        Assert.Equal("NEW HIGH SCORE!", Text("CommText"));
        Run(1.1f);
        InGameUI.EnemyKilled();
        Assert.Null(Find("CommText"));
        Assert.Equal("2", Text("KillsText"));
        Assert.Equal(2, GameLogic.PersistentData_HighestScore);

        // Saving, resetting and booting again reads the 2 back from the save file.
        GameLogic.SaveData();
        Host.Reset();
        Scenes.Register();
        Boot();
        Assert.Equal(2, GameLogic.PersistentData_HighestScore);
    }

    [Fact]
    public void Job13_Hud_fades_ammo_pulses_kills_and_shows_the_second_chance_timer()
    {
        Play();
        CanvasGroup ammo = Get<CanvasGroup>(InGameUI.Instance, "_BulletsCanvasGroup");
        // Ammo above zero shows the counter fully opaque within 0.2 s; zero fades it out and
        // removes the Bullets object.
        InGameUI.SetAmmo(5);
        Run(0.2f);
        Assert.Equal("5", Text("BulletsText"));
        Assert.Equal(1f, ammo.alpha);
        InGameUI.SetAmmo(0);
        Run(0.2f);
        Assert.Equal(0f, ammo.alpha);
        Assert.Null(Find("Bullets"));

        // A kill sets the pulse flag on the kills animator, and the timer text is shown exactly as
        // passed.
        InGameUI.EnemyKilled();
        Assert.True(Get<Animator>(InGameUI.Instance, "_KillsTextAnimator").GetBool(Animator.StringToHash("InGameUIPulse")));
        InGameUI.SecondChancePauseTimer(true, "2.5");
        Assert.Equal("2.5", Text("SecondChanceTimer"));
    }

    [Fact]
    public void Job14_Ad_test_buttons_preload_and_show_the_rewarded_interstitial_and_banner()
    {
        // The ad test scene loads on its own without Boot; with MobileAds.ResponseSeconds at 0.5,
        // the banner has loaded by 0.6 s.
        Host.LoadScene("scene_ads_test");
        Host.Frame(Frame);
        AdTestingScript buttons = Find("AdTesting").GetComponent<AdTestingScript>();
        buttons.TestPreload_RewardVideo();
        buttons.TestPreload_Interstitial();
        buttons.TestPreload_Banner();
        Run(0.6f);
        Assert.True(Adverts.instance.IsBannerLoaded());

        // Each show gets 1.2 s to finish and log its callbacks; the banner shows at once.
        buttons.TestCall_RewardVideo();
        Run(1.2f);
        Assert.Contains("Rewarded complete", Logs);
        buttons.TestCall_Interstitial();
        Run(1.2f);
        Assert.Contains("Interstitial opened", Logs);
        Assert.Contains("Interstitial finished", Logs);
        buttons.TestCall_Banner();
        Assert.Contains("[Ads] banner shown", Logs);
    }

    [Fact]
    public void Job15_Analytics_is_ready_a_frame_after_start_and_logs_retention_and_events()
    {
        // A last retention date of yesterday makes the wrapper count day 2 once it initializes;
        // before that, events are refused with a warning and reach no backend.
        PlayerPrefs.SetString("GameAnalytics.RetentionLastDate", DateTime.Now.AddDays(-1).ToString("dd-MM-yyyy"));
        GameAnalyticsWrapper analytics = new GameObject("Analytics").AddComponent<GameAnalyticsWrapper>();
        Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        GameAnalyticsWrapper.Event_StartGame();
        Assert.Contains(Logs, l => l.Contains("while Game Analytics not initialized"));
        Assert.DoesNotContain("[Firebase] start_game", Logs);

        // Initialization takes a frame; after it, retention and death events are logged to each
        // backend with the same parameters.
        Run(2 * Frame);
        Assert.Contains("[Firebase] day_2_opened", Logs);
        Assert.Contains("[AppsFlyer] day_2_opened ", Logs);
        GameAnalyticsWrapper.Event_Death(3f, 4, "Sniper shot");
        Assert.Contains("[Firebase] death time_alive=3, kills=4, killer=Sniper shot", Logs);
        Assert.Contains("[Answers] death time_alive=3, kills=4, killer=Sniper shot", Logs);
    }

    [Fact]
    public void Job16_Time_control_scales_the_fixed_and_particle_steps_and_refuses_zero()
    {
        // At scale 0.5 the fixed step is 0.02 × 0.5 = 0.01 and the particle step is 0.03 × 0.5 =
        // 0.015. SetTimescale(0) is rejected with a log and leaves 0.5, StopTimescale gives 0 with
        // both steps at 1, and ResetTimescale restores 1, 0.02 and 0.03.
        GameLogic.SetTimescale(0.5f);
        Assert.Equal((0.5f, 0.01f, 0.015f), (Time.timeScale, Time.fixedDeltaTime, Time.maximumParticleDeltaTime));
        GameLogic.SetTimescale(0f);
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Contains("Set timescale to 0! Use another function!", Logs);
        GameLogic.StopTimescale();
        Assert.Equal((0f, 1f, 1f), (Time.timeScale, Time.fixedDeltaTime, Time.maximumParticleDeltaTime));
        GameLogic.ResetTimescale();
        Assert.Equal((1f, 0.02f, 0.03f), (Time.timeScale, Time.fixedDeltaTime, Time.maximumParticleDeltaTime));
    }

    [Fact]
    public void Job17_Road_scrolls_stops_and_resumes_and_the_camera_shakes()
    {
        // The road moves obstacles down 0.5 units per second; StopRoad holds them and
        // SecondChanceReset starts them again, so after three seconds they are 1 unit lower.
        Play();
        Transform obstacles = Find("Obstacles").transform;
        float y = obstacles.position.y;
        Run(1f);
        Assert.Equal(y - 0.5f, obstacles.position.y, 2);
        MovingRoad.StopRoad();
        Run(1f);
        Assert.Equal(y - 0.5f, obstacles.position.y, 2);
        MovingRoad.SecondChanceReset();
        Run(1f);
        Assert.Equal(y - 1f, obstacles.position.y, 2);

        Transform shake = Find("Shake").transform;
        // A 0.2 s shake moves the Shake object off zero at once and returns it to zero within 0.3
        // s.
        PlayerCamera.ScreenShake(0.2f);
        Run(2 * Frame);
        Assert.NotEqual(Vector3.zero, shake.localPosition);
        Run(0.3f);
        Assert.Equal(Vector3.zero, shake.localPosition);
    }
}
