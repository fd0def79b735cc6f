/*
 * Keeps a list of the Enemy components whose colliders are inside this trigger, adding on enter
 * and removing on exit. Other code reads the list through the static EnemiesInLaser. The object
 * starts switched off, and Fist.HasWeapon turns it on and off.
 */
using System.Collections.Generic;
using UnityEngine;

public class FistLaserTrigger : MonoBehaviour
{
    public static FistLaserTrigger Instance;

    private List<Enemy> _enemiesInLaser;

    public static List<Enemy> EnemiesInLaser { get { return Instance._enemiesInLaser; } }

    private void Awake()
    {
        Instance = this;

        _enemiesInLaser = new List<Enemy>();
        gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        // Walks backward so RemoveAt doesn't skip the next element while dropping entries whose
        // Enemy was destroyed.
        for (int i = _enemiesInLaser.Count - 1; i >= 0; --i)
        {
            if (_enemiesInLaser[i] == null)
                _enemiesInLaser.RemoveAt(i);
        }
    }

    private void OnDisable()
    {
        // A re-enabled laser starts with no leftover entries.
        _enemiesInLaser.Clear();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        InTrigger(collider);
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        OutTrigger(collider);
    }

    private void InTrigger(Collider2D collider)
    {
        if (collider != null)
        {
            if (collider.CompareTag("Enemy"))
            {
                _enemiesInLaser.Add(collider.GetComponent<Enemy>());
            }
        }
    }

    private void OutTrigger(Collider2D collider)
    {
        if (collider != null)
        {
            if (collider.CompareTag("Enemy"))
            {
                _enemiesInLaser.Remove(collider.GetComponent<Enemy>());
            }
        }
    }
}
