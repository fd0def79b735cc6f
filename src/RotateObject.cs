/*
 * Spins the object about _Axis at _Speed degrees per second in local space. With _UseTimeScale off
 * it uses unscaled time, so it keeps turning while Time.timeScale is zero.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
    [SerializeField] private float _Speed = 1f;
    [SerializeField] private Vector3 _Axis = Vector3.forward;
    [SerializeField] private bool _UseTimeScale = true;

    // Update is called once per frame
    private void Update()
    {
        if (_UseTimeScale)
        {
            transform.Rotate(_Axis, _Speed * Time.deltaTime);
        }
        else
        {
            transform.Rotate(_Axis, _Speed * Time.unscaledDeltaTime);
        }
    }
}
