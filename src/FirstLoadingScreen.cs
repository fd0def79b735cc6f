/*
 * Loads the scenes in _SceneNames one after another, each replacing the last, while showing
 * progress and cycling a loading message. The object survives these loads and starts the next load
 * when the current one is done; after the last one it fades its canvas out and destroys itself 0.2
 * seconds later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FirstLoadingScreen : MonoBehaviour
{
    [SerializeField] string[] _SceneNames;
    [SerializeField] CanvasGroup _CanvasGroup;
    [SerializeField] Image _LoadingProgressBar;
    [SerializeField] Text _LoadingProgressText;
    [SerializeField] string[] _LoadingProgressTextStrings;
    [SerializeField] float _FadeOutTime = 0.1f;
    [SerializeField] float _ChangeTextTime = 0.4f;

    AsyncOperation _load;
    int _sceneCount;
    float _changeTextTimer;
    int _changeTextCount;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
        _load = SceneManager.LoadSceneAsync(_SceneNames[0], LoadSceneMode.Single);
        _LoadingProgressText.text = _LoadingProgressTextStrings[0];
    }

    void Update()
    {
        if (_load != null)
        {
            if (_LoadingProgressBar != null)
                _LoadingProgressBar.fillAmount = _load.progress;

            if (_load.isDone)
            {
                _sceneCount += 1;

                if (_sceneCount >= _SceneNames.Length)
                {
                    _load = null;
                    MainCanvas.FadeOut_Transparency_CanvasGroup(_CanvasGroup, 0.2f, 0f, false);
                    Destroy(gameObject, 0.2f);
                }
                else
                {
                    _load = SceneManager.LoadSceneAsync(_SceneNames[_sceneCount], LoadSceneMode.Single);
                }
            }

            _changeTextTimer += Time.deltaTime;
            if (_changeTextTimer >= _ChangeTextTime)
            {
                // Subtracting the interval rather than zeroing keeps the leftover time, so the
                // message changes at a steady rate even when frames are long.
                _changeTextTimer -= _ChangeTextTime;

                _changeTextCount += 1;
                // Text moves forward one step per interval and starts over after the last string.
                _LoadingProgressText.text = _LoadingProgressTextStrings[_changeTextCount % _LoadingProgressTextStrings.Length];
            }
        }
    }
}
