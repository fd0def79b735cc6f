/*
 * Copies the serialized version string into a static property and the sibling Text, also in edit
 * mode because of ExecuteInEditMode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GetVersion : MonoBehaviour 
{
    [SerializeField] private string _VersionName;

    private static string _versionName;
    public static string VersionName { get { return _versionName; } }

    private void Awake()
    {
        _versionName = _VersionName;
        GetComponent<Text>().text = _VersionName;
    }
}
