/*
 * Handles the visible player weapon. ShootInto spawns a muzzle flash and a VisualProjectile that
 * flies to a point. ThrownOut hands the model to MovingRoad, fires its animator trigger and
 * enables DestroyAfterTime, which starts that component's countdown.
 */
using UnityEngine;

public class PlayerWeaponModel : MonoBehaviour
{
    [SerializeField] private Transform _Muzzle;
    public Transform Muzzle
    {
        get { return _Muzzle; }
    }

    [SerializeField] private GameObject _MuzzleFlash;
    [SerializeField] private GameObject _Projectile;

    [SerializeField] private Animator _Animator;
    [SerializeField] private DestroyAfterTime _DestroyAfterTime;

    /// <summary>
    /// The trigger hash is static: the first instance to wake computes it, and every instance then
    /// shares it.
    /// </summary>
    private static bool _animatorHashDone;
    private static int _animatorHash_ThrownOut;

    private void Awake()
    {
        if (!_animatorHashDone)
        {
            _animatorHash_ThrownOut = Animator.StringToHash("ThrownOut");
            _animatorHashDone = true;
        }
    }

    public void ShootInto(Vector3 pos)
    {
        Instantiate(_MuzzleFlash, _Muzzle.position, Quaternion.identity);
        // LookRotation is given the direction as its up vector, so the projectile's up axis points
        // toward pos. That direction is measured from the weapon's pivot, not from the muzzle.
        Instantiate(_Projectile, _Muzzle.position, Quaternion.LookRotation(Vector3.forward, pos - transform.position))
                                .GetComponent<VisualProjectile>()
                                .SetTarget(pos);
    }

    public void ThrownOut()
    {
        MovingRoad.AddToRoadObstacle(transform);
        _Animator.SetTrigger(_animatorHash_ThrownOut);
        _DestroyAfterTime.enabled = true;
    }
}
