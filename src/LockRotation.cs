/*
 * Pins an object's rotation in LateUpdate, which runs after the Update-time changes. The rotation
 * is held to the start rotation, to a set rotation, or to face the main camera. SetRotation
 * switches the component to the set-rotation mode.
 */
using UnityEngine;

public class LockRotation : MonoBehaviour
{
    [SerializeField] private LockRotationType _LockRotationType;
    [SerializeField] private Quaternion _InspectorRotation;
    [SerializeField] private bool _IsFloater;

    private Quaternion _startRotation;

    // Use this for initialization
    private void Start()
    {
        _startRotation = transform.rotation;

        if (_LockRotationType == LockRotationType.facingCamera)
        {
            if (Camera.main != null)
            {
                transform.LookAt(Camera.main.transform, Vector3.up);
            }

            if (_IsFloater)
            {
                transform.SetParent(Camera.main.transform, true);
                // After LookAt, the forward axis points at the camera, so this step leaves the
                // object 3 units from it. For example, at a distance of 10 the object moves 7
                // units forward.
                transform.position += transform.forward * (Vector3.Distance(transform.position, Camera.main.transform.position) - 3f);
            }
        }
    }

    // Update is called once per frame
    private void LateUpdate()
    {
        if (_LockRotationType == LockRotationType.startRotation)
        {
            transform.rotation = _startRotation;
        }
        else if (_LockRotationType == LockRotationType.inspectorRotation)
        {
            transform.rotation = _InspectorRotation;
        }
        else if (_LockRotationType == LockRotationType.facingCamera)
        {
            // Each frame uses the camera's own up vector, so the object follows the camera's roll,
            // unlike the world-up LookAt in Start.
            transform.LookAt(Camera.main.transform, Camera.main.transform.up);
        }
    }

    public void SetRotation(Quaternion newRot)
    {
        _LockRotationType = LockRotationType.inspectorRotation;
        _InspectorRotation = newRot;
    }
}
