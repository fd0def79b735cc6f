using Galnovia.Ads;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The second-chance panel after the first death: a rewarded ad brings the player back, declining
/// reloads the scene. A failed or closed ad leaves the panel open.
/// </summary>
public class LostGamePanel : MonoBehaviour
{
    public static LostGamePanel Instance;

    /// <summary>
    /// Placeholder id; a real ad unit id must replace it.
    /// </summary>
    public const string ID_VIDEO_AD = "YOUR_REWARDED_AD_UNIT_ID";

    [SerializeField] private GameObject _Panel;
    [SerializeField] private float _SecondChanceDelay = 3f;

    private void Awake()
    {
        Instance = this;
        _Panel.SetActive(false);
    }

    public static void Show()
    {
        Instance._Panel.SetActive(true);
        GameLogic.StopTimescale();
    }

    public void Evt_SecondChanceButton()
    {
        Adverts.instance.ShowRewarded(ID_VIDEO_AD, SecondChanceRewarded, null, null, null);
    }

    public void Evt_DeclineButton()
    {
        _Panel.SetActive(false);
        InGameUI.ReloadScene();
        SceneManager.LoadScene("scene_main");
    }

    private void SecondChanceRewarded()
    {
        _Panel.SetActive(false);
        Player.SecondChanceUsed();
        GameLogic.SecondChanceRestart(_SecondChanceDelay);
    }
}
