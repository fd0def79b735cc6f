/*
 * Moves a visual bullet over _FlyTime seconds from where it was when SetTarget was called to the
 * target, then destroys it. SetTarget also schedules a fallback destroy after _BulletLife and
 * returns the flight time.
 */
using UnityEngine;

public class VisualProjectile : MonoBehaviour
{
    private Vector3 _startPos;
    private Vector3 _targetPos;
    private float _time;
    [SerializeField] private float _FlyTime = 0.045f;
    [SerializeField] private float _BulletLife = 5f;

    private void Update()
    {
        _time += Time.deltaTime;

        // Lerp clamps t at 1, so the bullet stops on the target. For example, 0.03 s into a 0.045
        // s flight it is two thirds of the way.
        transform.position = Vector3.Lerp(_startPos, _targetPos, _time/_FlyTime);
        
        if (_time >= _FlyTime)
        {
            Destroy(gameObject, .0001f);
        }
    }

    public float SetTarget(Vector3 pos)
    {
        Destroy(gameObject, _BulletLife);

        _startPos = transform.position;
        _targetPos = pos;
        _time = 0;
        return _FlyTime;
    }
}
