/*
 * Drives one enemy: each frame it either drifts down the screen, closes on the player, or, while
 * ranged, stops within range and fires projectiles on a cooldown. Fist and player-shot hits cost
 * it HP, make it drop its gun as a pickup at low HP, tint its sprites and stun it. Update, both
 * hit handlers and StunCoroutine share _stunTime: while it is above zero Update only counts it
 * down and leaves the velocity set by the stun alone. _charged latches on the first approach or
 * hit, so the enemy patrols again only if the player is dead. On death it leaves a corpse prefab,
 * tells EnemySpawner and InGameUI, and destroys itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Enemy : MonoBehaviour
{
    [SerializeField] private Rigidbody2D _Rigidbody;
    [SerializeField] private Animator _Animator;
    /// <summary>
    /// Renderers tinted by both blink coroutines; null entries are skipped when colors are written.
    /// </summary>
    [SerializeField] private SpriteRenderer[] _SpritesBlinkingSpriteRenderers;

    [SerializeField] private Transform _RangedWeaponSpawnTarget;
    /// <summary>
    /// Hidden by TurnOffWeapon when the enemy loses its gun; the objects themselves stay.
    /// </summary>
    [SerializeField] private SpriteRenderer[] _RangedWeaponSprites;
    [SerializeField] private GameObject _MuzzleFlash;
    [SerializeField] private GameObject _Projectile;
    [SerializeField] private Transform _ProjectileSpawnPoint;
    /// <summary>
    /// Spawned as a Pickup at _RangedWeaponSpawnTarget when a ranged enemy's HP falls to
    /// _HPToLoseRangedWeapon.
    /// </summary>
    [SerializeField] private GameObject _WeaponPrefab;
    [SerializeField] private Transform _Appearance;
    [SerializeField] private bool _LookAtPlayer;

    [SerializeField] private GameObject _DeadBodyPrefab;

    [SerializeField] private GameObject _FistHitEnemyParticle;
    [SerializeField] private GameObject _BulletHitEnemyParticle;

    /// <summary>
    /// Whole damage values are subtracted, so this can go below zero on the killing hit.
    /// </summary>
    int _hp;
    /// <summary>
    /// Seconds of stun left. Update does nothing but count it down while it is above zero, and
    /// StunCoroutine also sets it for the root phase after a stun.
    /// </summary>
    float _stunTime;
    /// <summary>
    /// Counts down only while the enemy is in shooting range and not stunned; reset to
    /// _RangedAttackCooldown on every shot and every surviving hit.
    /// </summary>
    float _shootCooldown;
    /// <summary>
    /// Set when the enemy starts charging or is hit and never cleared, so from then on it chases
    /// regardless of vertical distance.
    /// </summary>
    bool _charged;

    /// <summary>
    /// Static so the animator parameter names are hashed once and shared by every enemy.
    /// </summary>
    private static bool _animatorHashDone;
    private static int _animatorHash_Stunned;
    private static int _animatorHash_MovementSpeed;

    /// <summary>
    /// Handles to running coroutines, kept so a new hit can stop the previous routine before
    /// starting a fresh one.
    /// </summary>
    private IEnumerator _stunCoroutine;
    private IEnumerator _damageBlinkingCoroutine;
    private IEnumerator _lastHPBlinkingCoroutine;

    [SerializeField] float _Speed = 1.0f;
    [SerializeField] int _StartHP = 3;
    [SerializeField] bool _Ranged = true;
    /// <summary>
    /// Compared against the fist's squared velocity, so 10 means a speed of about 3.16.
    /// </summary>
    [SerializeField] float _MinFistVelocitySqrMagnitudeToDamage = 10.0f;

    [Header("Fist Hit")]
    [SerializeField] float _FistBaseStunTime = 1.0f;
    [SerializeField] float _FistBaseStunFistVelocityMod = 1.0f;
    [SerializeField] float _FistBaseStunKnockbackFromPlayerVelocityMod = 1.0f;
    [SerializeField] float _FistRootTimerAfterStun = 0.2f;

    [Header("Bullet Hit")]
    [SerializeField] float _BulletBaseStunTime = 1.0f;
    [SerializeField] float _BulletBaseStunFistVelocityMod = 1.0f;
    [SerializeField] float _BulletBaseStunKnockbackFromPlayerVelocityMod = 1.0f;
    [SerializeField] float _BulletRootTimerAfterStun = 0.2f;

    [SerializeField] float _DamageBlinkLength = 0.1f;
    [SerializeField] Color _DamageBlinkColor = Color.red;
    /// <summary>
    /// HP must equal this exactly to start the looping last-HP blink; with 3 HP and threshold 1, a
    /// 2-damage hit starts it, while a 3-damage hit kills instead.
    /// </summary>
    [SerializeField] int _LastHPThreshold = 1;
    [SerializeField] float _LastHPBlinkingLength = 0.5f;
    [SerializeField] Color _LastHPBlinkingColor = Color.red;
    [SerializeField] float _RangedAttackCooldown = 2.5f;
    /// <summary>
    /// Squared distance: 10 means the enemy stops and shoots once within about 3.16 units of the
    /// player.
    /// </summary>
    [SerializeField] float _SqrRangeToShoot = 10.0f;
    [SerializeField] int _HPToLoseRangedWeapon = 1;
    /// <summary>
    /// Compared with the vertical gap only, not the full distance.
    /// </summary>
    [SerializeField] float _RangeToCharge = 5.0f;
    /// <summary>
    /// Used directly as the patrol speed, not scaled by _Speed.
    /// </summary>
    [SerializeField] float _PatrolSpeedMod = 0.5f;

    private void Awake()
    {
        _hp = _StartHP;
        // Starting at a full cooldown means a newly charged ranged enemy waits the whole
        // _RangedAttackCooldown before its first shot.
        _shootCooldown = _RangedAttackCooldown;

        if (_animatorHashDone == false)
        {
            _animatorHash_Stunned = Animator.StringToHash("Stunned");
            _animatorHash_MovementSpeed = Animator.StringToHash("MovementSpeed");
            _animatorHashDone = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_stunTime <= 0)
        {
            if (Player.IsAlive == false)
            {
                GoPatrolDown();
                return;
            }

            // Once charged, the enemy chases at any distance; before that it charges only when the
            // vertical gap is under _RangeToCharge (e.g. 5), so an enemy level with the player but
            // far to the side still charges.
            if (_charged)
            {
                GoChargeAtPlayer();
            }
            else if (Mathf.Abs(Player.PlayerPosition.y - transform.position.y) < _RangeToCharge)
            {
                GoChargeAtPlayer();
            }
            else
            {
                GoPatrolDown();
            }
        }
        else
        {
            _stunTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Latches _charged, then melee enemies walk straight at the player at _Speed, while ranged
    /// ones walk in until within the square root of _SqrRangeToShoot and then stand still, firing
    /// whenever the cooldown has run out.
    /// </summary>
    void GoChargeAtPlayer()
    {
        _charged = true;

        if (_Ranged == false)
        {
            // Follow player
            _Rigidbody.velocity = (Player.PlayerPosition - transform.position).normalized * _Speed;
        }
        else
        {
            // Shoot player from range
            if ((Player.PlayerPosition - transform.position).sqrMagnitude > _SqrRangeToShoot)
            {
                _Rigidbody.velocity = (Player.PlayerPosition - transform.position).normalized * _Speed;
            }
            else
            {
                // Time spent walking in does not count toward the next shot, because the cooldown
                // only ticks here.
                if (_shootCooldown <= 0)
                {
                    Instantiate(_MuzzleFlash, _ProjectileSpawnPoint.position,Quaternion.identity);
                    // The rotation points the projectile's up axis at the player, which is the
                    // axis EnemyProjectile moves along.
                    GameObject proj = Instantiate(_Projectile, _ProjectileSpawnPoint.position, Quaternion.LookRotation(Vector3.forward, Player.PlayerPosition - transform.position));
                    proj.GetComponent<EnemyProjectile>().SetOwner(this);
                    _shootCooldown = _RangedAttackCooldown;
                }
                else
                {
                    _shootCooldown -= Time.deltaTime;
                }
                // Stand still while shooting, including frames that only count the cooldown down.
                _Rigidbody.velocity = Vector2.zero;
            }
        }

        if (_LookAtPlayer)
        {
            _Appearance.LookAt(Player.PlayerPosition, Vector3.forward);
        }
    }

    void GoPatrolDown()
    {
        _Rigidbody.velocity = Vector2.down * _PatrolSpeedMod;
        _Appearance.LookAt(transform.position + Vector3.down, Vector3.forward);
    }

    /// <summary>
    /// Punches slower than the threshold are ignored. Faster ones always mark the enemy as charged
    /// but deal damage only when it is not stunned, so a stun gives a short window in which further
    /// punches do nothing.
    /// </summary>
    public void HitByFist(Fist fist)
    {
        if (fist.LastFrameVelocity.sqrMagnitude < _MinFistVelocitySqrMagnitudeToDamage)
            return;

        _charged = true;

        if (_stunTime <= 0)
        {
            _hp -= fist.Damage;

            if (_Ranged)
            {
                if (_hp <= _HPToLoseRangedWeapon)
                {
                    TurnOffWeapon();
                    _Ranged = false;

                    // The pickup is handed the enemy's position and current velocity.
                    var weapon = Instantiate(_WeaponPrefab, _RangedWeaponSpawnTarget.position, _RangedWeaponSpawnTarget.rotation).GetComponent<Pickup>();
                    weapon.Land(transform.position, _Rigidbody.velocity);
                }
            }

            GameObject hitParticle = Instantiate(_FistHitEnemyParticle, transform.position, Quaternion.identity);
            // Integer overload of Random.Range, so the spin is a whole number of degrees from 0 to
            // 359.
            hitParticle.transform.Rotate(0,0,UnityEngine.Random.Range(0, 360));

            if (_hp <= 0)
            {
                // The corpse keeps the appearance's facing and gets the same fling as a fist stun:
                // current direction scaled by the velocity mod, plus a push away from the player.
                var dead = Instantiate(_DeadBodyPrefab, transform.position, _Appearance.rotation).GetComponent<Rigidbody2D>();
                dead.velocity = _Rigidbody.velocity.normalized * _FistBaseStunFistVelocityMod;
                dead.velocity += (Vector2)(transform.position - Player.PlayerPosition).normalized * _FistBaseStunKnockbackFromPlayerVelocityMod;
                // Unregisters from the spawner's list before the object goes away.
                EnemySpawner.DestroyedEnemy(this);
                InGameUI.EnemyKilled();
                Destroy(gameObject);
                return;
            }

            // A surviving hit resets the shot timer, so after recovering a ranged enemy waits a
            // full cooldown before firing.
            _shootCooldown = _RangedAttackCooldown;
            Stun(true);

            if (_hp == _LastHPThreshold)
            {
                // Stopping the old loop first keeps just one last-HP loop running.
                if (_lastHPBlinkingCoroutine != null)
                    StopCoroutine(_lastHPBlinkingCoroutine);

                _lastHPBlinkingCoroutine = LastHPBlinkingCoroutine();
                StartCoroutine(_lastHPBlinkingCoroutine);
            }
            else
            {
                if (_damageBlinkingCoroutine != null)
                    StopCoroutine(_damageBlinkingCoroutine);

                _damageBlinkingCoroutine = DamageBlinkingCoroutine();
                StartCoroutine(_damageBlinkingCoroutine);
            }
        }
    }

    /// <summary>
    /// Tints the sprites for _DamageBlinkLength seconds, then sets them back to white.
    /// </summary>
    IEnumerator DamageBlinkingCoroutine()
    {
        SpriteBlinkingChangeColor(_DamageBlinkColor);
        yield return new WaitForSeconds(_DamageBlinkLength);
        SpriteBlinkingChangeColor(Color.white);
    }

    /// <summary>
    /// Loops while the enemy lives, fading between the blink color and white. Each half-cycle lasts
    /// _LastHPBlinkingLength, and the lerp factor blinkTime / length runs from 1 to 0, so the color
    /// moves from targetColor toward currentColor. With a length of 0.5 it starts fully red and is
    /// halfway to white after 0.25 s.
    /// </summary>
    IEnumerator LastHPBlinkingCoroutine()
    {
        float blinkTime = _LastHPBlinkingLength;
        SpriteBlinkingChangeColor(_LastHPBlinkingColor);

        Color currentColor = Color.white;
        Color targetColor = _LastHPBlinkingColor;
        bool goToRed = false;
        yield return null;
        while (true)
        {
            blinkTime -= Time.deltaTime;
            if (blinkTime <= 0)
            {
                goToRed = !goToRed;
                if (goToRed)
                {
                    currentColor = _LastHPBlinkingColor;
                    targetColor = Color.white;
                }
                else
                {
                    currentColor = Color.white;
                    targetColor = _LastHPBlinkingColor;
                }
                blinkTime = _LastHPBlinkingLength;
            }

            SpriteBlinkingChangeColor(Color.Lerp(currentColor,targetColor, blinkTime / _LastHPBlinkingLength));

            yield return null;
        }
    }

    /// <summary>
    /// Replaces any running stun, so each hit restarts the stun timer instead of adding to the time
    /// left.
    /// </summary>
    void Stun(bool fist, float additionalStun = 0)
    {
        if (_stunCoroutine != null)
            StopCoroutine(_stunCoroutine);

        _stunCoroutine = StunCoroutine(fist, additionalStun);
        StartCoroutine(_stunCoroutine);
    }

    /// <summary>
    /// Sets the stunned animator flag, the stun time and a knockback velocity, then makes the body
    /// kinematic: it keeps sliding at that velocity but no longer reacts to forces or collisions.
    /// After the stun it zeroes velocity for the root time and then makes the body dynamic again.
    /// </summary>
    IEnumerator StunCoroutine(bool fist, float additionalStun)
    {
        _Animator.SetBool(_animatorHash_Stunned, true);

        if (fist)
        {
            _stunTime = _FistBaseStunTime;
            // Keeps the current direction but sets the speed to the mod, then adds a push away
            // from the player. Moving right with mod 1 while the player is straight below gives
            // (1,0)+(0,1) = (1,1); an enemy at rest gets only the push.
            _Rigidbody.velocity = _Rigidbody.velocity.normalized * _FistBaseStunFistVelocityMod;
            _Rigidbody.velocity += (Vector2)(transform.position - Player.PlayerPosition).normalized * _FistBaseStunKnockbackFromPlayerVelocityMod;
        }
        else
        {
            _stunTime = _BulletBaseStunTime;
            _Rigidbody.velocity = _Rigidbody.velocity.normalized * _BulletBaseStunFistVelocityMod;
            _Rigidbody.velocity += (Vector2)(transform.position - Player.PlayerPosition).normalized * _BulletBaseStunKnockbackFromPlayerVelocityMod;
        }

        _stunTime += additionalStun;
        _Rigidbody.angularVelocity = 0;
        _Rigidbody.bodyType = RigidbodyType2D.Kinematic;

        if (_LookAtPlayer)
        {
            _Appearance.LookAt(Player.Instance.transform, Vector3.forward);
        }

        // The wait length is read from _stunTime once here; Update counting it down afterwards
        // does not shorten this wait.
        yield return new WaitForSeconds(_stunTime);

        yield return null;
        if (fist)
        {
            if (_FistRootTimerAfterStun > 0)
            {
                _Rigidbody.velocity = Vector2.zero;
                // Setting _stunTime keeps Update from moving the enemy during the root, since it
                // moves only once this reaches zero.
                _stunTime = _FistRootTimerAfterStun;
                yield return new WaitForSeconds(_FistRootTimerAfterStun);
            }
        }
        else
        {
            if (_BulletRootTimerAfterStun > 0)
            {
                _Rigidbody.velocity = Vector2.zero;
                _stunTime = _BulletRootTimerAfterStun;
                yield return new WaitForSeconds(_BulletRootTimerAfterStun);
            }
        }

        // Only here does the body react to physics again and the animator leave the stun state.
        _Rigidbody.bodyType = RigidbodyType2D.Dynamic;
        _Animator.SetBool(_animatorHash_Stunned, false);
    }

    private void SpriteBlinkingChangeColor(Color target)
    {
        for (int i = 0; i < _SpritesBlinkingSpriteRenderers.Length; ++i)
        {
            if (_SpritesBlinkingSpriteRenderers[i] != null)
                _SpritesBlinkingSpriteRenderers[i].color = target;
        }
    }

    private void TurnOffWeapon()
    {
        for (int i = 0; i < _RangedWeaponSprites.Length; i++)
        {
            if (_RangedWeaponSprites[i] != null)
            {
                _RangedWeaponSprites[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Shot version of HitByFist: there is no velocity threshold or stun check, so every shot deals
    /// damage, and the corpse is spawned without a velocity of its own.
    /// </summary>
    public void HitByPlayerShot(PlayerWeaponScriptable scriptable, Vector3 hitPos)
    {
        Player.ShootInto(hitPos);

        _charged = true;
        _hp -= scriptable.Damage;

        if (_Ranged)
        {
            if (_hp <= _HPToLoseRangedWeapon)
            {
                TurnOffWeapon();
                _Ranged = false;

                var weapon = Instantiate(_WeaponPrefab, _RangedWeaponSpawnTarget.position, _RangedWeaponSpawnTarget.rotation).GetComponent<Pickup>();
                weapon.Land(transform.position, _Rigidbody.velocity);
            }
        }

        GameObject hitParticle = Instantiate(_BulletHitEnemyParticle, transform.position, Quaternion.identity);
        hitParticle.transform.Rotate(0, 0, UnityEngine.Random.Range(0, 360));

        if (_hp <= 0)
        {
            Instantiate(_DeadBodyPrefab, transform.position, _Appearance.rotation);
            EnemySpawner.DestroyedEnemy(this);
            InGameUI.EnemyKilled();
            Destroy(gameObject);
            return;
        }

        _shootCooldown = _RangedAttackCooldown;
        // false selects the bullet stun time, knockback and root values.
        Stun(false);

        if (_hp == _LastHPThreshold)
        {
            if (_lastHPBlinkingCoroutine != null)
                StopCoroutine(_lastHPBlinkingCoroutine);

            _lastHPBlinkingCoroutine = LastHPBlinkingCoroutine();
            StartCoroutine(_lastHPBlinkingCoroutine);
        }
        else
        {
            if (_damageBlinkingCoroutine != null)
                StopCoroutine(_damageBlinkingCoroutine);

            _damageBlinkingCoroutine = DamageBlinkingCoroutine();
            StartCoroutine(_damageBlinkingCoroutine);
        }
    }
}
