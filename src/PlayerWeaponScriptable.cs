/*
 * A data asset created in the editor that holds one weapon's name, damage, range, shot cooldown
 * and the prefab shown on the player. Each value is exposed only through a getter.
 */
using UnityEngine;

/// <summary>
/// The order value of 101 sets where this entry appears in the asset creation menu.
/// </summary>
[CreateAssetMenu(fileName = "New Player Weapon", menuName = "DeathPunch/Weapons/PlayerWeapon", order = 101)]
public class PlayerWeaponScriptable : ScriptableObject
{
    public int Damage
    {
        get { return _Damage; }
    }

    [SerializeField] private string _WeaponName = "Assault Rifle";
    [SerializeField] private int _Damage = 2;
    [SerializeField] private float _Range = 6f;
    public float Range
    {
        get { return _Range; }
    }
    [SerializeField] private float _CooldownBetweenShots;
    public float CooldownBetweenShots
    {
        get { return _CooldownBetweenShots; }
    }

    [SerializeField] private GameObject _WeaponOnPlayerPrefab;
    public GameObject WeaponOnPlayerPrefab
    {
        get { return _WeaponOnPlayerPrefab; }
    }
    public string WeaponName
    {
        get { return _WeaponName; }
    }
}
