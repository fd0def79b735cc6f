using System.Collections;
using UnityEngine;

public class MainCanvas : MonoBehaviour
{
    public static MainCanvas Instance;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// After the delay, alpha goes to 0 over fadeTime, in scaled time only when asked; then the
    /// group stops blocking raycasts.
    /// </summary>
    public static void FadeOut_Transparency_CanvasGroup(CanvasGroup canvasGroup, float fadeTime, float delay, bool scaledTime)
    {
        Instance.StartCoroutine(Instance.FadeOutCoroutine(canvasGroup, fadeTime, delay, scaledTime));
    }

    private IEnumerator FadeOutCoroutine(CanvasGroup canvasGroup, float fadeTime, float delay, bool scaledTime)
    {
        if (scaledTime)
            yield return new WaitForSeconds(delay);
        else
            yield return new WaitForSecondsRealtime(delay);

        float startAlpha = canvasGroup.alpha;
        float time = 0f;
        while (time < fadeTime)
        {
            yield return null;
            time += scaledTime ? Time.deltaTime : Time.unscaledDeltaTime;

            // The group's object may be destroyed while it fades.
            if (canvasGroup == null)
                yield break;

            canvasGroup.alpha = startAlpha * Mathf.Clamp01(1.0f - (time / fadeTime));
        }

        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
    }
}
