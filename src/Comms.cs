using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The on-screen message line. Messages last in unscaled time, since the game is slowed at death;
/// a new message replaces the one shown.
/// </summary>
public class Comms : MonoBehaviour
{
    public static Comms Instance;

    [SerializeField] private Text _CommText;
    [SerializeField] private string _HighScoreMessage = "NEW HIGH SCORE!";
    [SerializeField] private string _YouDiedMessage = "YOU DIED";

    private IEnumerator _commCoroutine;

    private void Awake()
    {
        Instance = this;
        _CommText.gameObject.SetActive(false);
    }

    public static void HighScoreCommunicate(float time)
    {
        Instance.Communicate(Instance._HighScoreMessage, time);
    }

    public static void YouDiedCommunicate(float time)
    {
        Instance.Communicate(Instance._YouDiedMessage, time);
    }

    public static void WeaponComm(float time, string weaponName)
    {
        Instance.Communicate(weaponName, time);
    }

    private void Communicate(string message, float time)
    {
        if (_commCoroutine != null)
            StopCoroutine(_commCoroutine);

        _commCoroutine = CommCoroutine(message, time);
        StartCoroutine(_commCoroutine);
    }

    private IEnumerator CommCoroutine(string message, float time)
    {
        _CommText.text = message;
        _CommText.gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(time);
        _CommText.gameObject.SetActive(false);
    }
}
