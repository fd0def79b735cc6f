/*
 * Moves the projectile along its own up axis at _Speed each frame, destroys it after _BulletLife
 * seconds or when punched, and records which enemy fired it.
 */
using UnityEngine;

public class EnemyProjectile : MonoBehaviour
{
    Enemy _owner;

    public Enemy Owner => _owner;

    [SerializeField] float _Speed = 1.0f;
    [SerializeField] float _BulletLife = 5.0f;


    // Update is called once per frame
    void Update()
    {
        transform.position = transform.position + transform.up * _Speed * Time.deltaTime;

        // The serialized lifetime itself counts down.
        _BulletLife -= Time.deltaTime;
        if (_BulletLife <= 0)
        {
            Destroy(gameObject);
        }
    }

    public void HitByFist(Fist fist)
    {
        Destroy(gameObject);
    }

    public void SetOwner(Enemy owner)
    {
        _owner = owner;
    }
}
