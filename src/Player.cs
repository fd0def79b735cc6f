/*
 * Runs the player: it auto-aims the held weapon at the first enemy inside the fist laser, fires it
 * on a cooldown and counts down ammo. On death it chooses between the second-chance panel and a
 * scene reload. Static accessors expose the single Instance set in Awake. Pickups call SetWeapon,
 * which swaps the weapon model under the aim pivot. Running out of ammo or dying throws the weapon
 * out. Static flags outlive scene reloads: Awake uses them to show an interstitial ad on every
 * load after the first, unless a second chance was used, and then clears that flag for the new
 * run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class Player : MonoBehaviour
{
    public static Player Instance;
    public static Transform PlayerTransform {get{return Instance.transform;}}
    public static Vector3 PlayerPosition {get{return PlayerTransform.position;}}
    public static PlayerWeaponScriptable CurrentWeapon { get { return Instance._currentWeapon; }}


    [SerializeField] private Transform _WeaponLookAt = null;
    [SerializeField] private LayerMask _ShootLayerMask;
    [SerializeField] private Animator _PlayerAnimator = null;

    private int _ammo = 0;
    private PlayerWeaponScriptable _currentWeapon = null;
    private List<GameObject> _weaponObjects = null;
    private PlayerWeaponModel _currentWeaponModel = null;
    private float _shootCooldown = 0f;
    private bool _alive = true;
    /// <summary>
    /// Static, so it carries over a scene reload and tells the next Awake that the previous run
    /// used its second chance.
    /// </summary>
    private static bool _secondChanceUsed = false;
    private float _gameStartTimestamp;

    private static bool _animatorHashDone = false;
    static int _animator_KillPlayer;
    static int _animator_SecondChanceRezPlayer;


    private void Awake()
    {
        Instance = this;
        _weaponObjects = new List<GameObject>();
        if (_animatorHashDone == false)
        {
            _animator_KillPlayer = Animator.StringToHash("KillPlayer");
            _animator_SecondChanceRezPlayer = Animator.StringToHash("SecondChanceRezPlayer");
            _animatorHashDone = true;
        }

        // Real time is used so that the death analytics duration ignores timescale changes.
        _gameStartTimestamp = Time.realtimeSinceStartup;

        GameAnalyticsWrapper.Event_StartGame();

        // ADS
        if (_firstLoad == false)
        {
            if(_secondChanceUsed == false)
            {
                AdController.ShowInterstitialStatic("ca-app-pub-0000000000000000/0000000000", Interstitial_Success, Interstitial_Failed, Interstitial_Open);
            }
        }
        _firstLoad = false;

        _secondChanceUsed = false;

        GameLogic.StopTimescale();
    }


    #region Interstitial Ad
    /// <summary>
    /// True only until the first Player Awake in the process, so the first game start shows no ad.
    /// </summary>
    private static bool _firstLoad = true;

    public void Interstitial_Success()
    {

    }

    public void Interstitial_Failed()
    {

    }

    public void Interstitial_Open()
    {
        GameAnalyticsWrapper.Event_Ad_InterstitialOpen();
        GameLogic.StopTimescale();
    }
    #endregion

    private void Update()
    {
        if (_alive == true)
        {
            if (_currentWeapon != null)
            {
                Fist.HasWeapon(true);
                _WeaponLookAt.rotation = Quaternion.LookRotation(Fist.FistPosition - PlayerPosition, Vector3.back);

                // The cooldown only counts down while it is positive. Once ready, it stays ready
                // until an enemy is in the laser, so the shot fires at once.
                if (_shootCooldown <= 0f)
                {
                    if (FistLaserTrigger.EnemiesInLaser.Count > 0)
                    {
                        // Casts toward the first enemy in the laser, limited to the weapon's range
                        // and the shoot mask. The first collider hit on that mask is the one that
                        // takes the shot.
                        RaycastHit2D ray = Physics2D.Raycast(transform.position, FistLaserTrigger.EnemiesInLaser[0].transform.position - transform.position, _currentWeapon.Range, _ShootLayerMask);
                        if (ray.collider != null)
                        {
                            ray.collider.GetComponent<Enemy>().HitByPlayerShot(_currentWeapon, ray.point);

                            _shootCooldown = _currentWeapon.CooldownBetweenShots;
                            _ammo--;
                            // At zero ammo the weapon is cleared and its model thrown out before
                            // the UI shows the new count.
                            if (_ammo <= 0)
                            {
                                _currentWeapon = null;
                                ThrowOutWeapon();
                            }
                            InGameUI.SetAmmo(_ammo);
                        }
                    }
                }
                else
                {
                    _shootCooldown -= Time.deltaTime;
                }
            }
            else
            {
                Fist.HasWeapon(false);
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Any trigger contact kills the player, and the other object's name is reported as the
        // killer.
        KillMe(collider.gameObject.name);
    }

    public static void KillMeStatic(string killer, float delay = 0f)
    {
        // A zero delay kills at once. Any other value waits in a coroutine.
        if (delay == 0f)
        {
            Instance.KillMe(killer);
        }
        else
        {
            Instance.StartCoroutine(Instance.KillMeDelayed(killer, delay));
        }
    }

    private IEnumerator KillMeDelayed(string killer, float delay)
    {
        yield return null;
        // Real-time waiting keeps the delay unaffected by the half timescale set on death.
        yield return new WaitForSecondsRealtime(delay);
        KillMe(killer);
    }

    private void KillMe(string killer)
    {
        // This guard makes repeated kills do nothing until SecondChanceReset sets _alive again.
        if (_alive == true)
        {
            // Game Analytics
            GameAnalyticsWrapper.Event_Death(Time.realtimeSinceStartup - _gameStartTimestamp, InGameUI.KilledEnemiesCount, killer);

            PlayerCamera.ScreenShake(.2f, -0.25f, -0.25f, 0f, 0.25f, 0.25f, 0f);
            Comms.YouDiedCommunicate(2f);
            _alive = false;
            MovingRoad.StopRoad();
            _currentWeapon = null;
            _ammo = 0;
            InGameUI.SetAmmo(_ammo);
            Fist.HasWeapon(false);
            ThrowOutWeapon();
            GameLogic.SetTimescale(0.5f);
            _PlayerAnimator.SetTrigger(_animator_KillPlayer);
            // The first death shows the lost panel after 2 real seconds. If the second chance was
            // already used, the scene reloads instead.
            if (_secondChanceUsed == false) StartCoroutine(LostGamePanelDelayedCoroutine(2f));
            else StartCoroutine(ReloadSceneDelayedCoroutine(2f));

            GameLogic.SaveData(); // save early
        }
    }
    public static void SecondChanceReset()
    {
        // Only life and the revive animation are restored. The weapon and ammo stay cleared from
        // the death.
        Instance._alive = true;
        Instance._PlayerAnimator.SetTrigger(_animator_SecondChanceRezPlayer);
    }

    private IEnumerator LostGamePanelDelayedCoroutine(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        LostGamePanel.Show();
    }

    private IEnumerator ReloadSceneDelayedCoroutine(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        InGameUI.ReloadScene();
        SceneManager.LoadScene("scene_main"); 

    }

    /// <summary>
    /// Announces the weapon, sets ammo and the UI count, then builds the weapon model.
    /// </summary>
    public static void SetWeapon(PlayerWeaponScriptable scriptable, int ammo)
    {
        Comms.WeaponComm(0.5f, scriptable.WeaponName);
        Instance._ammo = ammo;
        InGameUI.SetAmmo(Instance._ammo);
        Instance.UseWeapon(scriptable);
    }

    private void UseWeapon(PlayerWeaponScriptable scriptable)
    {
        // Throwing out first leaves the list holding only the new model.
        ThrowOutWeapon();
        _currentWeapon = scriptable;
        _weaponObjects.Add(Instantiate(scriptable.WeaponOnPlayerPrefab, _WeaponLookAt.position, _WeaponLookAt.rotation));
        // World position is kept, so the model stays at the pivot's pose when it is spawned.
        _weaponObjects[_weaponObjects.Count - 1].transform.SetParent(_WeaponLookAt, true);
        _currentWeaponModel = _weaponObjects[_weaponObjects.Count - 1].GetComponent<PlayerWeaponModel>();
    }

    private void ThrowOutWeapon()
    {
        for (int a = 0; a < _weaponObjects.Count; a++)
        {
            if (_weaponObjects != null) _currentWeaponModel.ThrownOut();
        }
        // With the list empty, a later call with no weapon skips the loop.
        _weaponObjects.Clear();
    }

    public static void ShootInto(Vector3 pos)
    {
        // Forwards to the current weapon model, so it relies on a weapon having been set.
        Instance._currentWeaponModel.ShootInto(pos);
    }

    public static void SecondChanceUsed() 
    {
        _secondChanceUsed = true;
    }
    public static bool IsAlive { get { return Instance._alive; } }
}
