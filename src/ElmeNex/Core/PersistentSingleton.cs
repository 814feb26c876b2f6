using UnityEngine;

namespace ElmeNex.Core
{
	/// <summary>
	/// Scene object kept across scene loads, reached through Singleton's Instance. The first
	/// instance stays; a later copy destroys itself in Awake.
	/// </summary>
	public abstract class PersistentSingleton<T> : Singleton<T> where T : MonoBehaviour
	{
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
	}
}
