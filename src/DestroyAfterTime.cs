/*
 * Counts a timer down from _StartTimer and destroys its GameObject once the timer reaches zero.
 * Each frame, Update first moves the object by _MovementVector per second. Then, depending on
 * _WayOfHandling, it writes the remaining time into _Txt and/or scales the alpha of whichever of
 * _Img, _Sprite, _Txt and _Mesh are assigned by the fraction of time left. Start only checks that
 * the needed references exist and logs an error when they don't; it does not stop Update from
 * using them.
 */
using UnityEngine;
using UnityEngine.UI;

public class DestroyAfterTime : MonoBehaviour
{
    [SerializeField] private RectTransform _Position;

    [SerializeField] private DestroyAfterTimeType _WayOfHandling;
    [SerializeField] private Text _Txt;
    [SerializeField] private Image _Img;
    [SerializeField] private SpriteRenderer _Sprite;
    [SerializeField] private MeshRenderer _Mesh;
    [SerializeField] private float _StartTimer = 5f;
    [SerializeField] private bool _MovementWorldSpaceSelf;
    [SerializeField] private Vector3 _MovementVector;
    private float _timer = 5f;

    // Use this for initialization
    void Start()
    {
        // SetTimer writes both fields, so a SetTimer call made before Start still takes effect
        // after this copy.
        _timer = _StartTimer;

        if (_WayOfHandling == DestroyAfterTimeType.showInText || _WayOfHandling == DestroyAfterTimeType.showInBoth)
        {
            if (_Txt == null)
            {
                Debug.LogError("No required text!");
            }
        }
        else if(_WayOfHandling == DestroyAfterTimeType.showInTransparency)
        {
            if (_Txt == null && _Img == null && _Sprite == null && _Mesh == null)
            {
                Debug.LogError("No required text or image!");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        _timer -= Time.deltaTime;

        if (_MovementVector != Vector3.zero)
        {
            if (_Position != null)
            {
                // A RectTransform moves in anchored UI space, so only the x and y of the vector
                // are used.
                _Position.anchoredPosition += (Vector2)_MovementVector * Time.deltaTime;
            }
            else if (_MovementWorldSpaceSelf == false)
            {
                transform.position += _MovementVector * Time.deltaTime;
            }
            else
            {
                // In this branch the vector is read along the object's own right, up and forward
                // axes instead of the world axes.
                transform.position += (transform.forward * _MovementVector.z + transform.up * _MovementVector.y + transform.right * _MovementVector.x) * Time.deltaTime;
            }
        }

        if (_WayOfHandling == DestroyAfterTimeType.showInText || _WayOfHandling == DestroyAfterTimeType.showInBoth)
        {
            // The format "00.00" pads to two integer digits, so 3.5 seconds shows as "03.50".
            _Txt.text = _timer.ToString("00.00");
        }

        if (_WayOfHandling == DestroyAfterTimeType.showInTransparency || _WayOfHandling == DestroyAfterTimeType.showInBoth)
        {
            if (_Img != null)
            {
                Color c = _Img.color;
                // Alpha is the fraction of time left. With _StartTimer at 5 and 2 seconds elapsed,
                // 3/5 gives 0.6.
                c.a = _timer / _StartTimer;
                _Img.color = c;
            }

            if (_Sprite != null)
            {
                Color c = _Sprite.color;
                c.a = _timer / _StartTimer;
                _Sprite.color = c;
                _Sprite.material.SetColor("_Color", c);
            }

            if (_Txt != null)
            {
                Color c = _Txt.color;
                c.a = _timer / _StartTimer;
                _Txt.color = c;
            }

            if (_Mesh != null)
            {
                Color c = _Mesh.material.GetColor("_Color");
                c.a = _timer / _StartTimer;
                _Mesh.material.SetColor("_Color", c);
            }
        }

        if (_timer <= 0)
        {
            Destroy(gameObject);
        }
    }

    public void SetTimer(float timeN)
    {
        _timer = timeN;
        _StartTimer = timeN;
    }
}
