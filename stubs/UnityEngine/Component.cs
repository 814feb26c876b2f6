// Stand-in for the Unity engine: Component and Behaviour (enabled with OnEnable/OnDisable).
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal bool awoken;

		public GameObject gameObject
		{
			get { return go; }
		}

		public Transform transform
		{
			get { return go?._transform; }
		}

		public string tag
		{
			get { return go.tag; }
			set { go.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			// Any string is compared as it is, so a tag not defined in the project just gives
			// false here; Unity instead reports an error for an undefined tag.
			return go.tag == tag;
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return go.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return go.GetComponentInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return go.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			go.SendMessage(methodName, value, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true, onEnabled, started;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (destroyed || go is null)
					return;
				if (value)
					GameObject.Enable(this);
				else if (onEnabled)
				{
					onEnabled = false;
					Runner.Send(this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return _enabled && go is not null && go.activeInHierarchy; }
		}
	}
}
