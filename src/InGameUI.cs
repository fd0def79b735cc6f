/*
 * Drives the in-game HUD through a static Instance: the kill counter, the ammo readout that fades
 * in and out, the best-score label, the second-chance countdown text and the play button. Kills
 * are compared against GameLogic's stored best, which is raised live, and Comms is notified once
 * per run. ReloadScene returns everything to the pre-play state and stops time; Evt_PlayButton
 * restarts time and shows the gameplay objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameUI : MonoBehaviour
{
    public static InGameUI Instance;

    [SerializeField] private CanvasGroup _MainCanvasGroup;

    [SerializeField] private CanvasGroup _BulletsCanvasGroup;
    [SerializeField] private Text _BulletsText;
    [SerializeField] private Animator _BulletsTextAnimator;

    [SerializeField] private float _FadeInAmmoTime = 0.1f;
    [SerializeField] private float _FadeOutAmmoTime = 0.1f;

    [SerializeField] private Text _KillsText;
    [SerializeField] private Animator _KillsTextAnimator;

    [SerializeField] private Text _SecondChancePauseTimerText;

    [SerializeField] private GameObject _PlayButton;

    [SerializeField] private Text _HighScoreText;

    [SerializeField] private GameObject[] _TurnOffBeforePlaying;

    /// <summary>
    /// Holds the running fade so the next ammo change can stop it before starting the opposite
    /// fade.
    /// </summary>
    private IEnumerator _fadeAmmoCoroutine;

    private int _killedEnemiesCount;

    public static int KilledEnemiesCount { get { return Instance._killedEnemiesCount; } }

    private bool _highscoreBeaten;

    public static bool HighscoreBeaten
    {
        get
        {
            return Instance._highscoreBeaten;
        }
    }

    private static bool _animatorHashDone = false;
    private static int _animatorHash_InGameUIPulse = 0;

    private void Awake()
    {
        // Only the first instance initialises; a later one leaves Instance pointing at the first.
        if (Instance == null)
        {
            Instance = this;
            
            _killedEnemiesCount = 0;

            if (!_animatorHashDone)
            {
                _animatorHash_InGameUIPulse = Animator.StringToHash("InGameUIPulse");

                _animatorHashDone = true;
            }

            // Starts a fade-out, so the ammo group is hidden at startup.
            SetAmmo(0);
            
            Instance._killedEnemiesCount = 0;
            Instance._KillsText.text = "0";
            Instance._PlayButton.SetActive(true);
            // false deactivates the listed objects; Evt_PlayButton turns them back on.
            Instance.TurnOffBeforePlaying(false);
            InGameUI.SecondChancePauseTimer(false);
        }
    }

    private void Start()
    {
        // Set in Start, after every Awake in the scene, so GameLogic has loaded the data by then.
        Instance._HighScoreText.text = "BEST: " + GameLogic.PersistentData_HighestScore;
    }

    public static void EnemyKilled()
    {
        Instance._killedEnemiesCount += 1;
        // Example: stored best 10; the 11th kill notifies Comms and sets the best to 11, and the
        // 12th sets it to 12 without notifying again.
        if (Instance._killedEnemiesCount > GameLogic.PersistentData_HighestScore)
        {
            if (!Instance._highscoreBeaten)
            {
                // COMMUNICATE
                Comms.HighScoreCommunicate(1.0f);
            }
            Instance._highscoreBeaten = true;
            GameLogic.NewHighestScore(Instance._killedEnemiesCount);
        }
        Instance._KillsText.text = Instance._killedEnemiesCount.ToString();
        Instance._KillsTextAnimator.SetTrigger(_animatorHash_InGameUIPulse);
    }

    public static void SetAmmo(int ammo)
    {
        Instance.SetAmmoInner(ammo);
    }

    public static void ReloadScene()
    {
        SetAmmo(0);
        Instance._killedEnemiesCount = 0;
        Instance._KillsText.text = "0";
        // Cleared so the next run can notify Comms again.
        Instance._highscoreBeaten = false;
        Instance._PlayButton.SetActive(true);
        Instance.TurnOffBeforePlaying(false);
        Instance._HighScoreText.text = "BEST: " + GameLogic.PersistentData_HighestScore;
        // Time stays stopped until Evt_PlayButton resets it.
        GameLogic.StopTimescale();
    }

    private void SetAmmoInner(int ammo)
    {
        this._BulletsText.text = ammo.ToString();
        _BulletsTextAnimator.SetTrigger(_animatorHash_InGameUIPulse);

        // Negative ammo only updates the text and pulse; no fade starts.
        if (ammo == 0)
        {
            if (_fadeAmmoCoroutine != null)
            {
                StopCoroutine(_fadeAmmoCoroutine);
            }
            _fadeAmmoCoroutine = FadeOutAmmoCoroutine(_FadeOutAmmoTime);
            StartCoroutine(_fadeAmmoCoroutine);
        }
        else if (ammo > 0)
        {
            if (_fadeAmmoCoroutine != null)
            {
                StopCoroutine(_fadeAmmoCoroutine);
            }
            _fadeAmmoCoroutine = FadeInAmmoCoroutine(_FadeInAmmoTime);
            StartCoroutine(_fadeAmmoCoroutine);
        }
    }

    private IEnumerator FadeOutAmmoCoroutine(float fadeOutTime)
    {
        yield return null;
        if (_BulletsCanvasGroup.alpha > 0)
        {
            float startAlpha = _BulletsCanvasGroup.alpha;

            _BulletsCanvasGroup.interactable = false;
            _BulletsCanvasGroup.blocksRaycasts = true;

            float time = 0;
            while (time < fadeOutTime)
            {
                yield return null;

                // Unscaled time keeps this fade running when ReloadScene stops time right after
                // SetAmmo(0).
                time += Time.unscaledDeltaTime;

                // Fixes an crash, maybe a unity bug
                if (_BulletsCanvasGroup == null)
                    break;

                // Linear from startAlpha to zero, e.g. start 1 at time 0.05 of 0.1 gives 0.5; the
                // last step can go below zero, so alpha is then set to exactly zero.
                _BulletsCanvasGroup.alpha = startAlpha * (1.0f - (time / fadeOutTime));
            }

            if (_BulletsCanvasGroup != null)
            {
                _BulletsCanvasGroup.alpha = 0.0f;
                // The object is switched off here, which is why FadeInAmmoCoroutine reactivates it
                // before fading.
                _BulletsCanvasGroup.gameObject.SetActive(false);
            }
        }
    }

    public static void SecondChancePauseTimer(bool onOff, string text = "0.0")
    {
        Instance._SecondChancePauseTimerText.text = text;
        // The text is always set; the active state changes only when it differs.
        if (Instance._SecondChancePauseTimerText.gameObject.activeSelf != onOff)
        {
            Instance._SecondChancePauseTimerText.gameObject.SetActive(onOff);
        }
    }

    private IEnumerator FadeInAmmoCoroutine(float fadeInTime)
    {
        yield return null;
        if (_BulletsCanvasGroup.alpha < 1)
        {
            float startAlpha = _BulletsCanvasGroup.alpha;
            float alphaDiff = 1.0f - _BulletsCanvasGroup.alpha;

            _BulletsCanvasGroup.gameObject.SetActive(true);
            _BulletsCanvasGroup.blocksRaycasts = true;

            float time = 0;
            while (time < fadeInTime)
            {
                yield return new WaitForEndOfFrame();

                // Scaled Time.deltaTime, so this fade advances only while time is running.
                time += Time.deltaTime;

                // e.g. a start alpha of 0.4 gives alphaDiff 0.6, so halfway through the alpha is
                // 0.7.
                _BulletsCanvasGroup.alpha = startAlpha + ((time / fadeInTime) * alphaDiff);
            }
            _BulletsCanvasGroup.interactable = true;
            _BulletsCanvasGroup.alpha = 1.0f;
        }
    }

    public void Evt_PlayButton()
    {
        GameLogic.ResetTimescale();
        _PlayButton.SetActive(false);
        // true reactivates the objects hidden before play.
        TurnOffBeforePlaying(true);
    }

    private void TurnOffBeforePlaying(bool newState)
    {
        for (int i = 0; i < _TurnOffBeforePlaying.Length; ++i)
        {
            _TurnOffBeforePlaying[i].SetActive(newState);
        }
    }
}
