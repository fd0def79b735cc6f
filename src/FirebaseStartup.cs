/*
 * Starts Firebase: remote-config defaults are set first, then dependencies are checked
 * asynchronously and the result is handed back to the main thread through Loom. If they are
 * available, analytics collection is enabled, the initialized flag is set, OnInitialized is
 * raised, and remote config is initialized after that.
 */
using System;
using Firebase;
using Firebase.Analytics;
using UnityEngine;

public class FirebaseStartup : MonoBehaviour
{
    [SerializeField] private FirebaseRemoteConfig _FirebaseRemoteConfig;

    public static event Action OnInitialized;
    private static bool s_isFirebaseInitialized;
    private static bool _isAnalyticsEnabled = true;

    public static bool IsFirebaseInitialized()
    {
        return s_isFirebaseInitialized;
    }

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        _FirebaseRemoteConfig.InitializeStandards();

        StartFirebase();
    }

    public void StartFirebase()
    {
        if (_isAnalyticsEnabled == false)
            return;

        Loom.Initialize();

        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            // The continuation can run off the main thread, so the Unity-side work is queued back
            // onto it.
            Loom.QueueOnMainThread(() =>
            {
                OnDependenciesProcessed(task.Result);
            });
        });
    }

    private void OnDependenciesProcessed(DependencyStatus status)
    {
        if (status == DependencyStatus.Available)
        {
            InitializeFirebase();
            _FirebaseRemoteConfig.Initialize();
        }
        else
        {
            Debug.LogError("Could not resolve all Firebase dependencies: " + status);
        }
    }



    private void InitializeFirebase()
    {
        FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
        s_isFirebaseInitialized = true;

        OnInitialized?.Invoke();
    }
}
