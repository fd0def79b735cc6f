/*
 * Destroys its game object whenever a fist hits it.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public void HitByFist(Fist fist)
    {
        Destroy(gameObject);
    }
    
}
