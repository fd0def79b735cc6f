/*
 * Chooses how DestroyAfterTime shows its countdown: as text, as fading alpha, or both.
 */
using UnityEngine;
using UnityEngine.UI;

public enum DestroyAfterTimeType
{
    showInText, showInTransparency, showInBoth
}
