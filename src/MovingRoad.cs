/*
 * Scrolls the road texture and slides the obstacle parent downward at a matching rate every frame
 * until stopped. The static Instance lets other scripts attach obstacles to the road, stop it when
 * the player dies and restart it on a second chance.
 */
using UnityEngine;

public class MovingRoad : MonoBehaviour
{
    public static MovingRoad Instance;

    [SerializeField] private Transform _RoadTransform = null;
    [SerializeField] private float _Speed = 1f;
    [SerializeField] private MeshRenderer _MeshRenderer = null;
    [SerializeField] private Transform _ObstaclesParent = null;

    private Material _targetMat = null;
    private Vector2 _offset = Vector2.zero;
    private Vector3 _obstaclesParentLocalPos = new Vector3();
    private bool _roadOn = true;


    private void Awake()
    {
        Instance = this;
    }
    private void Start()
    {
        // Reading .material gives this renderer its own material instance, so changing its offset
        // leaves the shared asset untouched.
        _targetMat = _MeshRenderer.material;
    }

    private void Update()
    {
        if (_roadOn == true)
        {
            _targetMat.mainTextureOffset = _offset;
            _offset.y += Time.deltaTime * _Speed;

            _obstaclesParentLocalPos = _ObstaclesParent.localPosition;
            // The texture offset is in UV units, so the obstacle shift is multiplied by the road's
            // y scale to keep pace. For example, speed 1 with scale 10 moves obstacles 10 local
            // units per second.
            _obstaclesParentLocalPos.y -= Time.deltaTime * _Speed * _RoadTransform.localScale.y;
            _ObstaclesParent.localPosition = _obstaclesParentLocalPos;
        }
    }

    public static void AddToRoadObstacle(Transform tr)
    {
        tr.SetParent(Instance._ObstaclesParent, true);
    }

    public static void StopRoad()
    {
        Instance._roadOn = false;
    }

    public static void SecondChanceReset()
    {
        Instance._roadOn = true;
    }

}
