/*
 * On Awake, insets _UIContainer 25 units from the top and 35 from the bottom when the device model
 * string contains the matched identifier, and clears both insets otherwise.
 */
using UnityEngine;

public class ScaleCanvasToIPhoneX : MonoBehaviour
{
    [SerializeField] private RectTransform _UIContainer;

    private void Awake()
    {
        if (SystemInfo.deviceModel.Contains("iPhone10"))
        {
            _UIContainer.offsetMax = new Vector2(0f, -25f);
            _UIContainer.offsetMin = new Vector2(0f, 35);
        }
        else
        {
            _UIContainer.offsetMax = new Vector2(0f, 0f);
            _UIContainer.offsetMin = new Vector2(0f, 0f);
        }
    }
}
