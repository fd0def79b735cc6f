/*
 * Public parameterless handlers, usable as animation event targets, that deactivate or destroy
 * this GameObject or the assigned _TargetGameObject, either at once or after a tiny delay.
 */
using UnityEngine;

public class AnimatorDisableWhenFinished : MonoBehaviour
{
    [SerializeField] private GameObject _TargetGameObject;

    public void Evt_DisableObject()
    {
        gameObject.SetActive(false);
    }

    public void Evt_DisableObjectNextFrame()
    {
        // Invoke calls InvokeDisable by name once the tiny delay has passed, so the deactivation
        // happens after this call returns and not during it.
        Invoke("InvokeDisable", .0001f);
    }

    public void Evt_DestroyObject()
    {
        Destroy(gameObject);
    }
    public void Evt_DestroyNextFrame()
    {
        Destroy(gameObject, .0001f);
    }

    public void Evt_DisableTargetObject()
    {
        _TargetGameObject.SetActive(false);
    }

    public void Evt_DestroyTargetObject()
    {
        Destroy(_TargetGameObject);
    }

    private void InvokeDisable()
    {
        gameObject.SetActive(false);
    }
}
