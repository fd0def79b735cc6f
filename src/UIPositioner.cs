/*
 * Each LateUpdate, in edit mode too, copies this object's world position and rotation onto
 * _Target, and its local scale as well when _UseScale is set. With _OverwriteRect set, it also
 * sizes the target's RectTransform to this one's rect. LateUpdateArtificial lets other code force
 * the same sync.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIPositioner : MonoBehaviour
{
    [SerializeField] private Transform _Target;

    private RectTransform _rectTransform;
    private RectTransform _targetRectTransform;

    [SerializeField] private bool _UseScale = true;
    [SerializeField] private bool _OverwriteRect;

    private void Awake()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _targetRectTransform = _Target.gameObject.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _targetRectTransform = _Target.gameObject.GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        LateUpdateArtificial();
    }

    public void LateUpdateArtificial()
    {
        if (_UseScale)
        {
            // Local scale is copied, so the world scales match only when both parents scale alike.
            _Target.localScale = transform.localScale;
        }

        _Target.position = transform.position;
        _Target.rotation = transform.rotation;

        if (_OverwriteRect)
        {
            // sizeDelta equals the rect size only when the target's anchors coincide.
            _targetRectTransform.sizeDelta = new Vector2(_rectTransform.rect.width, _rectTransform.rect.height);
        }
    }
}
