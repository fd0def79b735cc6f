using UnityEngine;

namespace Galnovia.Helpers
{
	/// <summary>
	/// Debug with a tag shown before the message.
	/// </summary>
	public static class DDebug
	{
		public static void Log(string message, string tag)
		{
			Debug.Log(Tagged(message, tag));
		}

		public static void LogWarning(string message, string tag)
		{
			Debug.LogWarning(Tagged(message, tag));
		}

		public static void LogError(string message, string tag)
		{
			Debug.LogError(Tagged(message, tag));
		}

		public static void LogError(string message)
		{
			Debug.LogError(message);
		}

		private static string Tagged(string message, string tag)
		{
			return string.IsNullOrEmpty(tag) ? message : "[" + tag + "] " + message;
		}
	}
}
