using UnityEngine;

namespace ElmeNex.Core
{
	/// <summary>
	/// Scene object kept across scene loads. The first instance stays; a later copy destroys
	/// itself in Awake. Instance finds the existing object of type T, else creates one.
	/// </summary>
	public abstract class PersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		protected static T _instance;

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<T>();
					if (_instance == null)
						_instance = new GameObject(typeof(T).Name).AddComponent<T>();
					DontDestroyOnLoad(_instance.gameObject);
				}
				return _instance;
			}
		}

		protected virtual void Awake()
		{
			if (_instance == null || _instance == this)
			{
				_instance = this as T;
				DontDestroyOnLoad(gameObject);
			}
			else
			{
				Destroy(gameObject);
			}
		}

		public virtual void OnDestroy()
		{
			if (_instance == this)
				_instance = null;
		}
	}
}
