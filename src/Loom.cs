using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread, in order, in its Update.
/// </summary>
public class Loom : MonoBehaviour
{
    private static Loom _instance;
    private static readonly List<Action> _queue = new List<Action>();

    /// <summary>
    /// Makes the one Loom object, kept across scene loads. Main thread only.
    /// </summary>
    public static void Initialize()
    {
        if (_instance != null)
            return;

        _instance = new GameObject("Loom").AddComponent<Loom>();
        DontDestroyOnLoad(_instance.gameObject);
    }

    public static void QueueOnMainThread(Action action)
    {
        lock (_queue)
        {
            _queue.Add(action);
        }
    }

    private void Update()
    {
        List<Action> actions;
        lock (_queue)
        {
            actions = new List<Action>(_queue);
            _queue.Clear();
        }

        for (int i = 0; i < actions.Count; ++i)
        {
            actions[i]();
        }
    }
}
