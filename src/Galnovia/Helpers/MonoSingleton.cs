using UnityEngine;

namespace Galnovia.Helpers
{
	/// <summary>
	/// Gives the live instance, making an object with the component when there is none. Declares no
	/// Awake, so the subclass keeps its own.
	/// </summary>
	public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T _instance;

		public static T instance
		{
			get
			{
				if (_instance == null)
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				return _instance;
			}
		}
	}
}
