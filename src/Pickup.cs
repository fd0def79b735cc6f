/*
 * Launches a dropped pickup onto the road with a random spin and impulse, then damps it over a
 * random time until it lands and becomes collectable. Land parents it to the moving road and
 * schedules its destruction after _Lifetime, whether or not it is collected. A fist hit on a
 * landed weapon pickup freezes its physics and lerps it to the player. When it arrives, the player
 * is given the weapon and a random ammo count.
 */
using System.Collections;
using UnityEngine;

public class Pickup : MonoBehaviour
{
    [SerializeField] private Rigidbody2D _Rigidbody = null;
    [SerializeField] private Animator _PickupAnimator = null;
    [SerializeField] private CircleCollider2D _Collider = null;
    [SerializeField] private PickupType _PickupType;
    [SerializeField] private SpriteRenderer[] _FlyingSprite = null;
    [SerializeField] private SpriteRenderer[] _LandSprite = null;
    [SerializeField] private PlayerWeaponScriptable _PlayerWeaponScriptable = null;
    [SerializeField] private float _LandMinX = -1f;
    [SerializeField] private float _LandMaxX = 1f;
    [SerializeField] private float _LandMinY = -1f;
    [SerializeField] private float _LandMaxY = 1f;
    [SerializeField] private float _LandTimeMin = 1f;
    [SerializeField] private float _LandTimeMax = 1f;
    [SerializeField] private float _AngularVelocityMin = 15f;
    [SerializeField] private float _AngularVelocityMax = 90f;
    [SerializeField] private float _OwnerVelocityKept = 0.2f;
    [SerializeField] private float _Lifetime = 10f;
    [SerializeField] private float _FlyToPlayerTime = 0.5f;
    [SerializeField] private float _FlyToPlayerRotationSpeed = 360f * 3f;
    [SerializeField] private int _AmmoCountMin = 10;
    [SerializeField] private int _AmmoCountMax = 10;

    private bool _canBePickedUp = false;

    /// <summary>
    /// Static so that the trigger hash is computed once and shared by every pickup.
    /// </summary>
    private static bool _animatorHashDone = false;
    private static int _animatorHash_Landed;


    private void Awake()
    {
        if (_animatorHashDone == false)
        {
            _animatorHash_Landed = Animator.StringToHash("Landed");
            _animatorHashDone = true;
        }
    }

    public void Land(Vector3 ownerPos, Vector2 ownerVelocity)
    {
        // Parenting to the obstacle holder makes the pickup scroll with the road while it lies
        // there.
        MovingRoad.AddToRoadObstacle(transform);
        StartCoroutine(LandCoroutine(ownerPos, ownerVelocity));
        Destroy(gameObject, _Lifetime);
    }

    private IEnumerator LandCoroutine(Vector3 ownerPos, Vector2 ownerVelocity)
    {
        _canBePickedUp = false;

        Vector2 force = new Vector2(Random.Range(_LandMinX, _LandMaxX), Random.Range(_LandMinY, _LandMaxY));

        // The int overload of Random.Range excludes its max, so Random.Range(0, 2) gives 0 or 1,
        // which picks a random spin direction.
        _Rigidbody.angularVelocity = Random.Range(_AngularVelocityMin, _AngularVelocityMax) * ((Random.Range(0, 2) == 0) ? 1 : -1);
        _Rigidbody.velocity = ownerVelocity;
        _Rigidbody.AddForce(force, ForceMode2D.Impulse);

        // Lets one frame pass so the launch velocity and impulse take effect before damping
        // begins.
        yield return null;

        float timeMax = Random.Range(_LandTimeMin, _LandTimeMax);
        float time = timeMax;

        while (time > 0)
        {
            // Each frame multiplies the velocity by the remaining fraction, so the decay
            // compounds. With timeMax 1, the first frame keeps almost all of it, and at time 0.5
            // it is halved again on top of earlier cuts.
            _Rigidbody.velocity *= time / timeMax;
            _Rigidbody.angularVelocity *= time / timeMax;
            // Below a speed of about 0.32 (squared 0.1) the wait ends early: time becomes 0, then
            // goes negative after the subtraction, which ends the loop.
            if (_Rigidbody.velocity.sqrMagnitude < 0.1f)
            {
                time = 0f;
            }
            time -= Time.deltaTime;
            yield return null;
        }

        _PickupAnimator.SetTrigger(_animatorHash_Landed);
        _Rigidbody.velocity = Vector2.zero;
        _Rigidbody.angularVelocity = 0;
        // Only from here can a fist hit collect the pickup.
        _canBePickedUp = true;
        LandSpriteOn();
    }

    private void LandSpriteOn()
    {
        for (int a = 0; a < _FlyingSprite.Length; a++)
        {
            if (_FlyingSprite[a] != null) _FlyingSprite[a].enabled = false;
        }
        for (int a = 0; a < _LandSprite.Length; a++)
        {
            if (_LandSprite[a] != null) _LandSprite[a].enabled = true;
        }
    }

    public void HitByFist(Fist fist)
    {
        if (_canBePickedUp == true)
        {
            // Clearing the flag first makes further hits ignored. With the collider off and the
            // body kinematic, physics no longer moves it while it is being carried.
            _canBePickedUp = false;
            _Collider.enabled = false;
            _Rigidbody.bodyType = RigidbodyType2D.Kinematic;
            _Rigidbody.velocity = Vector2.zero;
            _Rigidbody.angularVelocity = 0;
            switch (_PickupType)
            {
                // Only weapon pickups do anything further. Other types just become inert.
                case PickupType.weapon:
                    StartCoroutine(FlyToPlayerCoroutine(_FlyToPlayerTime));
                    break;
            }
        }
    }

    private IEnumerator FlyToPlayerCoroutine(float flyToPlayerTime)
    {
        // Detaching from the road stops the scrolling parent from dragging it off its path.
        transform.SetParent(null);
        Vector3 startPos = transform.position;
        float time = 0f;
        yield return null;

        while (time < flyToPlayerTime)
        {
            // Lerps toward the player's current position each frame, so the pickup follows a
            // moving player and arrives when time reaches flyToPlayerTime.
            transform.position = Vector3.Lerp(startPos, Player.PlayerPosition, time / flyToPlayerTime);
            transform.Rotate(0f, 0f, _FlyToPlayerRotationSpeed * Time.deltaTime);
            time += Time.deltaTime;
            yield return null;
        }

        // Destroy takes effect at the end of the frame, so the line after it still runs.
        Destroy(gameObject);
        // The int overload excludes the max. When min and max are equal, as with the default 10
        // and 10, it returns that value.
        Player.SetWeapon(_PlayerWeaponScriptable, Random.Range(_AmmoCountMin, _AmmoCountMax));
    }
}
