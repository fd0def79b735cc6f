using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's wrapper of Firebase Remote Config.
/// </summary>
public class FirebaseRemoteConfig : MonoBehaviour
{
    /// <summary>
    /// Defaults of the keys that the game reads; remote values are off unless the server turns them on.
    /// </summary>
    public void InitializeStandards()
    {
        Dictionary<string, object> defaults = new Dictionary<string, object>();
        defaults.Add("remoteConfig_enabled", "false");
        for (int i = 1; i <= 6; ++i)
        {
            defaults.Add("Level_" + i + "_TimeToStart", i * 30);
        }
        Firebase.RemoteConfig.FirebaseRemoteConfig.SetDefaults(defaults);
    }

    /// <summary>
    /// Fetches, then activates on the main thread.
    /// </summary>
    public void Initialize()
    {
        Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync().ContinueWith(task =>
        {
            Loom.QueueOnMainThread(() =>
            {
                Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();
            });
        });
    }

    public static Firebase.RemoteConfig.ConfigValue GetConfigValue(string key)
    {
        return Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key);
    }
}
