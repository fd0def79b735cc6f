/*
 * Forwards an animation event to Sniper.AnimationFinished, which starts the delayed shot.
 */
using UnityEngine;

public class SniperAnimationEvent : MonoBehaviour
{
    public void Evt_AnimationFinished()
    {
        Sniper.AnimationFinished();
    }
}
