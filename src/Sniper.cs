/*
 * Runs an enemy sniper shot in stages. Shoot is a static call on the Instance set in Awake: it
 * shows the laser, turns _RotationTransform to the given z angle and speeds up the aiming
 * animation to fit the charge time. An animation event then reaches AnimationFinished through
 * SniperAnimationEvent, which restarts ShootCoroutine. The coroutine waits, raycasts from the
 * laser toward the player, and then either kills the player or lets a Fist block the shot.
 * SecondChanceReset cancels a pending shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sniper : MonoBehaviour
{
    public static Sniper Instance;

    [SerializeField] private Transform _RotationTransform;
    [SerializeField] private Transform _DistanceTransform;
    [SerializeField] private Transform _LookAtTransform;
    [SerializeField] private float _Distance = 10f;

    [SerializeField] private GameObject _SniperLaser;
    [SerializeField] private Animator _SniperLaserAnimator;

    [SerializeField] private GameObject _SniperProjectile;

    [SerializeField] private LayerMask _SniperShotLayerMask;
    public static LayerMask SniperShotLayerMask
    {
        get { return Instance._SniperShotLayerMask; }
    }

    private static bool _animatorHashDone;
    private static int _animator_AimingSpeed;

    [SerializeField] private Vector3 _SniperShotBlockedScreenShakeMins;
    [SerializeField] private Vector3 _SniperShotBlockedScreenShakeMaxs;
    [SerializeField] private float _SniperShotBlockedScreenShakeTime;

    #region Setup
    private void Awake()
    {
        Instance = this;

        if (!_animatorHashDone)
        {
            _animator_AimingSpeed = Animator.StringToHash("AimingSpeed");
            _animatorHashDone = true;
        }
    }

    private void Start()
    {
        // Places the rig on the player and pushes _DistanceTransform out along local y to
        // _Distance.
        transform.position = Player.PlayerPosition;

        Vector3 position = _DistanceTransform.localPosition;
        position.y = _Distance;
        _DistanceTransform.localPosition = position;

        _SniperLaser.SetActive(false);
    }

    private void Update()
    {
        _LookAtTransform.LookAt(Player.PlayerPosition, Vector3.forward);
    }
    #endregion

    #region Main Methods
    private float _nextDelayAfterCharging;
    public static void Shoot(float positionRotation, float chargingShotTime, float delayAfterCharging = .5f)
    {
        Instance._SniperLaser.SetActive(true);

        Instance._RotationTransform.rotation = Quaternion.identity;
        // Resetting to identity first makes the angle absolute instead of adding to the previous
        // shot's rotation.
        Instance._RotationTransform.Rotate(0f, 0f, positionRotation);

        // AimingSpeed is the inverse of the charge time, so a 2-second charge gives 0.5.
        Instance._SniperLaserAnimator.SetFloat(_animator_AimingSpeed, 1f / chargingShotTime);

        // ShootCoroutine reads this only after waiting one frame, so a Shoot call in that frame
        // changes the wait.
        Instance._nextDelayAfterCharging = delayAfterCharging;
    }

    private IEnumerator _sniperCoroutine;
    public static void AnimationFinished()
    {
        if (Instance._sniperCoroutine != null)
        {
            Instance.StopCoroutine(Instance._sniperCoroutine);
        }

        Instance._sniperCoroutine = Instance.ShootCoroutine();
        Instance.StartCoroutine(Instance._sniperCoroutine);
    }

    private IEnumerator ShootCoroutine()
    {
        yield return null;
        yield return new WaitForSeconds(_nextDelayAfterCharging);

        // The ray runs from the laser toward the player for up to 50 units and checks only
        // _SniperShotLayerMask. The first hit decides the outcome; a hit with neither tag, or no
        // hit at all, fires nothing and just hides the laser.
        RaycastHit2D hitInfo = Physics2D.Raycast(_SniperLaser.transform.position, Player.PlayerPosition - _SniperLaser.transform.position, 50f, _SniperShotLayerMask);
        if (hitInfo.collider != null)
        {
            if (hitInfo.collider.CompareTag("Player"))
            {
                float flyTime = Instantiate(_SniperProjectile, _SniperLaser.transform.position, Quaternion.LookRotation(Vector3.forward, Player.PlayerPosition - _SniperLaser.transform.position)).GetComponent<VisualProjectile>().SetTarget(Player.PlayerPosition);
                // Passes the projectile's flight time along with the cause text.
                Player.KillMeStatic("Sniper shot", flyTime);
            }
            else if (hitInfo.collider.CompareTag("Fist"))
            {
                // The bullet is rotated toward the player but is sent only as far as the blocking
                // hit point.
                Instantiate(_SniperProjectile, _SniperLaser.transform.position, Quaternion.LookRotation(Vector3.forward, Player.PlayerPosition - _SniperLaser.transform.position)).GetComponent<VisualProjectile>().SetTarget(hitInfo.point);
                PlayerCamera.ScreenShake(_SniperShotBlockedScreenShakeTime, _SniperShotBlockedScreenShakeMins.x, _SniperShotBlockedScreenShakeMins.y, _SniperShotBlockedScreenShakeMins.z, _SniperShotBlockedScreenShakeMaxs.x, _SniperShotBlockedScreenShakeMaxs.y, _SniperShotBlockedScreenShakeMaxs.z);

                Fist.BlockSniperShot(hitInfo.point, _SniperLaser.transform.position);
            }
        }

        _SniperLaser.SetActive(false);
    }

    /// <summary>
    /// Cancels a pending shot and hides the laser; it does not touch the laser animator.
    /// </summary>
    public static void SecondChanceReset()
    {
        if (Instance._sniperCoroutine != null)
        {
            Instance.StopCoroutine(Instance._sniperCoroutine);
        }

        Instance._SniperLaser.SetActive(false);
    }
    #endregion
}
