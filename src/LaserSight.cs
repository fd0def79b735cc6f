/*
 * Each frame casts 50 units along forward against the sniper shot mask and moves the laser child
 * to the hit distance along _DirectionForDistance, e.g. distance 3 with (0,0,1) gives (0,0,3);
 * with no hit it uses _NothingHitLocalPos.
 */
using UnityEngine;

public class LaserSight : MonoBehaviour 
{
    [SerializeField] private Transform _LaserTransform;

    [SerializeField] private Vector3 _DirectionForDistance;
    [SerializeField] private Vector3 _NothingHitLocalPos;

    private Vector3 _startLocalScale;

    private void Start()
    {
        _startLocalScale = transform.localScale;
    }
    

    private void Update () 
	{
        RaycastHit2D castHit = Physics2D.Raycast(transform.position, transform.forward, 50.0f, Sniper.SniperShotLayerMask);
        
        if (castHit.collider != null)
        {
            _LaserTransform.localPosition = _DirectionForDistance * castHit.distance;
        }
        else
        {
            _LaserTransform.localPosition = _NothingHitLocalPos;
        }
    }
}
