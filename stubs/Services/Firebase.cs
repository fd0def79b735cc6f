// Stand-in for the Firebase SDK (Firebase, Firebase.Analytics, Firebase.RemoteConfig): analytics
// events are printed while collection is on; the remote config is fetched from a local file of
// key=value lines that the FIREBASE_REMOTE_CONFIG_FILE environment variable names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public static class FirebaseApp
    {
        /// <summary>
        /// Always reports Available without checking anything, whereas the Firebase SDK can report
        /// that its dependencies are missing.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string _text;
        public Parameter(string parameterName, string parameterValue) { _text = parameterName + "=" + parameterValue; }
        public Parameter(string parameterName, long parameterValue) { _text = parameterName + "=" + parameterValue; }
        public Parameter(string parameterName, double parameterValue) { _text = parameterName + "=" + parameterValue.ToString(CultureInfo.InvariantCulture); }
    }

    public static class FirebaseAnalytics
    {
        /// <summary>
        /// Starts off, so events are dropped until SetAnalyticsCollectionEnabled(true) is called;
        /// Firebase Analytics collects by default.
        /// </summary>
        private static bool _collectionEnabled;

        public static void SetAnalyticsCollectionEnabled(bool enabled) { _collectionEnabled = enabled; }
        internal static void Reset() { _collectionEnabled = false; }

        public static void LogEvent(string name) => LogEvent(name, new Parameter[0]);

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            if (_collectionEnabled)
                Debug.Log("[Firebase] " + name + (parameters.Length > 0 ? " " + string.Join(", ", parameters.Select(p => p._text)) : ""));
        }
    }
}

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        private readonly string _value;
        internal ConfigValue(string value) { _value = value; }
        public string StringValue => _value ?? "";
        public double DoubleValue => double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
    }

    public static class FirebaseRemoteConfig
    {
        private static Dictionary<string, string> _defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> _fetched = new Dictionary<string, string>();
        private static Dictionary<string, string> _active = new Dictionary<string, string>();

        internal static void Reset() { _defaults = new Dictionary<string, string>(); _fetched = _active = new Dictionary<string, string>(); }

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            _defaults = defaults.ToDictionary(p => p.Key, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>Reads the config file; no file, nothing fetched.</summary>
        public static Task FetchAsync()
        {
            string file = Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_FILE");
            _fetched = string.IsNullOrEmpty(file) || !File.Exists(file) ? new Dictionary<string, string>() :
                File.ReadAllLines(file).Where(l => l.Contains('=')).ToDictionary(l => l.Split('=')[0].Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
            Debug.Log("[Firebase] remote config fetched " + _fetched.Count + " values");
            // The returned task is already complete, unlike the SDK, whose fetch waits on the
            // network.
            return Task.CompletedTask;
        }

        public static bool ActivateFetched()
        {
            _active = _fetched;
            return _active.Count > 0;
        }

        public static ConfigValue GetValue(string key) =>
            new ConfigValue(_active.TryGetValue(key, out string v) ? v : _defaults.TryGetValue(key, out string d) ? d : null);
    }
}
