using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    private const string SOUND_ON_KEY = "AudioManager.SoundOn";

    [SerializeField] private AudioSource _AudioSource;

    /// <summary>
    /// Static so LoadSettings works before the instance has woken.
    /// </summary>
    private static bool _soundOn = true;

    private void Awake()
    {
        Instance = this;
    }

    public void PlaySound(AudioClip clip, SoundImportance importance, bool loop, float delay)
    {
        if (_soundOn == false)
            return;

        _AudioSource.clip = clip;
        _AudioSource.loop = loop;
        _AudioSource.PlayDelayed(delay);
    }

    public static void LoadSettings()
    {
        _soundOn = PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1;
    }

    public static void SaveSettings()
    {
        PlayerPrefs.SetInt(SOUND_ON_KEY, _soundOn ? 1 : 0);
        PlayerPrefs.Save();
    }
}
