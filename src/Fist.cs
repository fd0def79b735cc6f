/*
 * Moves a fist by dragging: while the primary button is held, each frame's world-space cursor
 * movement, scaled per axis, is passed to the rigidbody and the position is clamped to hand-tuned
 * borders. Collisions with tagged objects are routed to their HitByFist handlers. Static helpers
 * switch the aiming state and spawn block particles. They read the static Instance that Awake
 * sets, so one fist per scene is expected.
 */
using UnityEngine;

public class Fist : MonoBehaviour
{
    public static Fist Instance;

    /// <summary>
    /// Reads Instance, so it is only valid after a Fist's Awake has run.
    /// </summary>
    public static Vector3 FistPosition { get { return Instance.transform.position; } }



    [SerializeField] private Rigidbody2D _Rigidbody;
    [SerializeField] private Transform _Appearance;
    [SerializeField] private Animator _Animator;
    [SerializeField] private GameObject _SniperBlockProjectileParticle;
    [SerializeField] private GameObject _EnemyBlockProjectileParticle;

    [SerializeField] private int _Damage = 1;

    // Making the prototype simple by just hand-tweaking
    [SerializeField] private float _MinYBorder;
    [SerializeField] private float _MaxYBorder;

    [SerializeField] private float _MinXBorder;
    [SerializeField] private float _MaxXBorder;

    [SerializeField] private float _MovementModifierX = 1.1f;
    [SerializeField] private float _MovementModifierY = 1.1f;

    private Vector3 _previousCursorPos;
    private Vector3 _currentCursorPos;
    private Vector3 _currentCursorDiff;

    private Vector2 _lastFramePos;
    private Vector2 _currentFramePos;
    private Vector2 _lastFrameVelocity;

    private bool _hasWeapon = false;

    /// <summary>
    /// The hashes are static, computed once by the first Fist to wake and reused by every later
    /// one.
    /// </summary>
    private static bool _animatorHashDone = false;
    private static int _animatorHash_FistAiming  = 0;
    private static int _animatorHash_FistPulseScale = 0;
    public Rigidbody2D FistRigidbody { get { return _Rigidbody; } }
    public Vector2 LastFrameVelocity { get { return _lastFrameVelocity; } }
    public int Damage { get { return _Damage; } }

    private void Awake()
    {
        Instance = this;

        if (!_animatorHashDone)
        {
            _animatorHash_FistAiming = Animator.StringToHash("FistAiming");
            _animatorHash_FistPulseScale = Animator.StringToHash("FistPulseScale");
            _animatorHashDone = true;
        }
    }

    private void Update()
    {
        if (Player.IsAlive)
        {
            if (Input.GetButtonDown("Fire1"))
            {
                _currentCursorPos = Input.mousePosition;
                _currentCursorPos = Camera.main.ScreenToWorldPoint(_currentCursorPos);
                _currentCursorPos.z = 0.0f;

                // Zeroing the diff on the press frame means a cursor sample left over from an
                // earlier drag can't make the fist jump.
                _currentCursorDiff = Vector3.zero;
            }
            else if (Input.GetButton("Fire1"))
            {
                _currentCursorPos = Input.mousePosition;
                _currentCursorPos = Camera.main.ScreenToWorldPoint(_currentCursorPos);
                _currentCursorPos.z = 0.0f;

                // While held, the diff is this frame's cursor displacement in world units, e.g.
                // cursor from (1,2) to (1.5,2) gives (0.5,0).
                _currentCursorDiff = _currentCursorPos - _previousCursorPos;
            }
            else
            {
                _currentCursorDiff = Vector3.zero;
            }

            // With both modifiers at 1.1 that 0.5 becomes 0.55, so the fist moves slightly further
            // than the cursor.
            _currentCursorDiff.y *= _MovementModifierY;
            _currentCursorDiff.x *= _MovementModifierX;

            _Rigidbody.MovePosition(transform.position + _currentCursorDiff);
            // The clamp works on the transform's current position: each axis outside its [min,
            // max] border snaps to it, e.g. y 4.3 with _MaxYBorder 4 becomes 4, and the transform
            // is only rewritten when something changed.
            _currentFramePos = transform.position;

            if (_currentFramePos.y > _MaxYBorder)
                _currentFramePos.y = _MaxYBorder;
            else if (_currentFramePos.y < _MinYBorder)
                _currentFramePos.y = _MinYBorder;

            if (_currentFramePos.x > _MaxXBorder)
                _currentFramePos.x = _MaxXBorder;
            else if (_currentFramePos.x < _MinXBorder)
                _currentFramePos.x = _MinXBorder;

            if (transform.position != (Vector3)_currentFramePos)
                transform.position = _currentFramePos;

            // Displacement per frame, not divided by time: going from (0,0) to (0.2,0.1) in one
            // frame gives (0.2,0.1).
            _lastFrameVelocity = _currentFramePos - _lastFramePos;
            _Appearance.localRotation = Quaternion.LookRotation(transform.position - Player.PlayerPosition, Vector3.back);
            
            _lastFramePos = _currentFramePos;
            // Stored on every alive frame, even with the button up, so the next held frame diffs
            // against the latest sample.
            _previousCursorPos = _currentCursorPos;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        SomethingHit(collision);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        SomethingHit(collision);
    }

    /// <summary>
    /// Called from both enter and stay, so a target's HitByFist can run repeatedly while the
    /// contact lasts. Tags are checked in order; untagged contacts do nothing.
    /// </summary>
    private void SomethingHit(Collision2D collision)
    {
        if (collision.collider != null)
        {
            if (collision.collider.CompareTag("Enemy"))
            {
                collision.collider.GetComponent<Enemy>().HitByFist(this);
            }
            else if (collision.collider.CompareTag("Projectile"))
            {
                EnemyProjectile blockedProjectile = collision.collider.GetComponent<EnemyProjectile>();
                // The particle turns from the fist toward the projectile's owner.
                Vector3 ownerPosition = blockedProjectile.Owner.transform.position;
                Instantiate(Instance._EnemyBlockProjectileParticle, transform.position, Quaternion.LookRotation(Vector3.forward, ownerPosition - Instance.transform.position));
                blockedProjectile.HitByFist(this);
            }
            else if (collision.collider.CompareTag("Obstacle"))
            {
                collision.collider.GetComponent<Obstacle>().HitByFist(this);
            }
            else if (collision.collider.CompareTag("Pickup"))
            {
                collision.collider.GetComponent<Pickup>().HitByFist(this);
                // Only pickups pulse the fist's animator.
                _Animator.SetTrigger(_animatorHash_FistPulseScale);
            }
        }
    }

    /// <summary>
    /// Only touches the animator and the laser trigger when the state changes, so repeated calls
    /// with the same value cost nothing.
    /// </summary>
    public static void HasWeapon(bool hasWeapon)
    {
        if (Instance._hasWeapon != hasWeapon)
        {
            Instance._hasWeapon = hasWeapon;
            Instance._Animator.SetBool(_animatorHash_FistAiming, Instance._hasWeapon);
            // FistLaserTrigger turns itself off in its Awake, so it is active only while the fist
            // holds a weapon, and disabling it empties its enemy list.
            FistLaserTrigger.Instance.gameObject.SetActive(hasWeapon);
        }
    }

    public static void BlockSniperShot(Vector3 position, Vector3 sniperOrigin)
    {
        // The particle spawns at the given position, but its up axis is aimed from the fist's
        // position, not from that position, toward sniperOrigin.
        Instantiate(Instance._SniperBlockProjectileParticle, position, Quaternion.LookRotation(Vector3.forward, sniperOrigin - Instance.transform.position));
    }
}
