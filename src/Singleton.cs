using UnityEngine;

/// <summary>
/// One instance per type, kept across scene loads. Instance finds the existing object of type T,
/// else creates a GameObject named after T with T added. A destroyed instance compares equal to
/// null, so the next call finds or creates a new one. T need not derive from this class.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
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

	public virtual void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}
}
