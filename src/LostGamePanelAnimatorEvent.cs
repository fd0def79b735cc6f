/*
 * Plays the heartbeat sound when an animation event calls Evt_HeartBeatSound, unless the inspector
 * flag turns events off.
 */
using UnityEngine;

public class LostGamePanelAnimatorEvent : MonoBehaviour
{
    [SerializeField] private bool _EventsOn = true;

    public void Evt_HeartBeatSound()
    {
        if (_EventsOn == true) AudioManager.Instance.PlaySound(AudioClipsSingleton.HeartBeatSoundsPump, SoundImportance.high, false, 0f);
    }

}
