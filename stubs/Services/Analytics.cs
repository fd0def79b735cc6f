// Stand-ins for the AppsFlyer and Fabric Answers analytics SDKs: each prints the event and its
// values.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("[AppsFlyer] " + eventName + " " + string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value)));
    }
}

namespace Fabric.Answers
{
    public static class Answers
    {
        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            Debug.Log("[Answers] " + eventName + " " + string.Join(", ", (customAttributes ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value)));
        }
    }
}
