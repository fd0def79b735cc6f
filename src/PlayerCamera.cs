/*
 * Shakes the camera by jittering the local position of _ScreenShakeTransform. The static
 * ScreenShake writes a duration and per-axis offset ranges onto the Instance set in Awake. Update
 * then adds a fresh random offset each frame until the time runs out, and afterwards holds the
 * transform at the position captured in Start.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
    public static PlayerCamera Instance;

    [SerializeField] private Transform _ScreenShakeTransform;
    private Vector3 _screenShakeStartLocalPos;
    private Vector3 _screenShakeMins;
    private Vector3 _screenShakeMaxs;
    private float _screenShakeTime;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        _screenShakeStartLocalPos = _ScreenShakeTransform.localPosition;
    }

    private void Update()
    {
        if (_screenShakeTime > 0)
        {
            _ScreenShakeTransform.localPosition = _screenShakeStartLocalPos + new Vector3(Random.Range(_screenShakeMins.x, _screenShakeMaxs.x),
                                                                                          Random.Range(_screenShakeMins.y, _screenShakeMaxs.y),
                                                                                          Random.Range(_screenShakeMins.z, _screenShakeMaxs.z));
            _screenShakeTime -= Time.deltaTime;
        }
        else
        {
            _ScreenShakeTransform.localPosition = _screenShakeStartLocalPos;
        }
    }

    public static void ScreenShake(float time = .2f, float minX = -0.25f, float minY = -0.25f, float minZ = 0f, float maxX = .25f, float maxY = .25f, float maxZ = 0f)
    {
        // A new call replaces the remaining time and ranges instead of adding to a shake that is
        // running. The defaults give 0.2 s within ±0.25 on x and y, with no shake on z.
        Instance._screenShakeTime = time;
        Instance._screenShakeMins = new Vector3(minX, minY, minZ);
        Instance._screenShakeMaxs = new Vector3(maxX, maxY, maxZ);
    }
}
