using UnityEngine;

/// <summary>
/// Holds the game's clips.
/// </summary>
public class AudioClipsSingleton : MonoBehaviour
{
    public static AudioClipsSingleton Instance;

    [SerializeField] private AudioClip _HeartBeatSoundsPump;

    public static AudioClip HeartBeatSoundsPump { get { return Instance._HeartBeatSoundsPump; } }

    private void Awake()
    {
        Instance = this;
    }
}
