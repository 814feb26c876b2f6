// Stand-in for the Unity engine: GameObject (components, activation, tags, Find, SendMessage).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> comps = new List<Component>();
		internal Transform _transform;
		internal bool active = true, asset, dying;
		internal int sceneHandle;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(false, name)
		{
		}

		public GameObject(string name, params Type[] components) : this(Array.IndexOf(components, typeof(RectTransform)) >= 0, name)
		{
			foreach (Type t in components)
				if (t != typeof(RectTransform) && t != typeof(Transform))
					AddComponent(t);
		}

		internal GameObject(bool rect, string name)
		{
			_name = name;
			_transform = rect ? new RectTransform() : new Transform();
			Attach(_transform);
			sceneHandle = SceneManager.active.handle;
			all.Add(this);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any string is accepted and stored here; Unity throws when the tag is not defined in the
		/// tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get { return active && !destroyed && (_transform.parent_ is null ? !asset : _transform.parent_.go.activeInHierarchy); }
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public void SetActive(bool value)
		{
			if (active == value || destroyed)
				return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy)
			{
				if (value)
					Activate(this);
				else
					Deactivate(this);
			}
		}

		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (c is Behaviour b)
				Runner.behaviours.Add(b);
		}

		internal static void Activate(GameObject g)
		{
			if (!g.activeInHierarchy)
				return;
			foreach (Component c in g.comps.ToArray())
				Enable(c);
			foreach (Transform t in g._transform.children.ToArray())
				Activate(t.go);
		}

		internal static void Enable(Component c)
		{
			if (c.destroyed || !c.go.activeInHierarchy)
				return;
			if (!c.awoken)
			{
				c.awoken = true;
				Runner.Send(c, "Awake");
			}
			if (c is Behaviour b && b._enabled && !b.onEnabled && !b.destroyed && b.go.activeInHierarchy)
			{
				b.onEnabled = true;
				Runner.Send(b, "OnEnable");
				if (!b.started)
					Runner.startQueue.Add(b);
			}
		}

		internal static void Deactivate(GameObject g)
		{
			foreach (Component c in g.comps.ToArray())
			{
				if (c is Behaviour b && b.onEnabled)
				{
					b.onEnabled = false;
					Runner.Send(b, "OnDisable");
				}
				if (c is MonoBehaviour m)
					Runner.StopRoutines(m, null);
			}
			foreach (Transform t in g._transform.children.ToArray())
				Deactivate(t.go);
		}

		static void Nodes(GameObject g, List<GameObject> l)
		{
			l.Add(g);
			foreach (Transform t in g._transform.children)
				Nodes(t.go, l);
		}

		internal static void KillTree(GameObject g)
		{
			if (g.dying)
				return;
			var nodes = new List<GameObject>();
			Nodes(g, nodes);
			foreach (GameObject n in nodes)
				n.dying = true;
			Deactivate(g);
			foreach (GameObject n in nodes)
				foreach (Component c in n.comps.ToArray())
					if (c.awoken && !c.destroyed)
						Runner.Send(c, "OnDestroy");
			foreach (GameObject n in nodes)
			{
				n.destroyed = true;
				all.Remove(n);
				foreach (Component c in n.comps)
					Bury(c);
			}
			g._transform.parent_?.children.Remove(g._transform);
		}

		internal static void Bury(Component c)
		{
			c.destroyed = true;
			if (c is Behaviour b)
				Runner.behaviours.Remove(b);
			if (c is MonoBehaviour m)
			{
				Runner.StopRoutines(m, null);
				Runner.CancelInvokes(m, null);
			}
		}

		public Component AddComponent(Type componentType)
		{
			Type t = componentType;
			if (t == null || t.IsAbstract || t.IsGenericTypeDefinition || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Transform) || !typeof(Component).IsAssignableFrom(t))
			{
				Debug.LogError("AddComponent asking for invalid type '" + t + "' on '" + _name + "'.");
				return null;
			}
			if (t == typeof(RectTransform))
				return _transform is RectTransform ? null : MakeRect();
			if (t.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(t) is not null)
			{
				Debug.LogError("Can't add component '" + t.Name + "' to " + _name + " because such a component is already added to the game object!");
				return null;
			}
			foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (r != null && !r.IsAbstract && GetComponent(r) is null)
						AddComponent(r);
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(t, true);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			Object.InitSerialized(c, 0);
			Attach(c);
			Enable(c);
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return AddComponent(typeof(T)) as T;
		}

		RectTransform MakeRect()
		{
			Transform old = _transform;
			var rt = new RectTransform { go = this };
			rt.CopyFrom(old);
			rt.parent_ = old.parent_;
			rt.children = old.children;
			foreach (Transform ch in rt.children)
				ch.parent_ = rt;
			if (rt.parent_ is not null)
				rt.parent_.children[rt.parent_.children.IndexOf(old)] = rt;
			comps[comps.IndexOf(old)] = rt;
			_transform = rt;
			old.destroyed = true;
			return rt;
		}

		static bool Scan(GameObject g, Type t, List<Component> r, bool inactive, bool first)
		{
			if (inactive || g.activeInHierarchy)
				foreach (Component c in g.comps)
					if (t.IsInstanceOfType(c))
					{
						r.Add(c);
						if (first)
							return true;
					}
			return false;
		}

		static bool Down(GameObject g, Type t, List<Component> r, bool inactive, bool first)
		{
			if (Scan(g, t, r, inactive, first))
				return true;
			foreach (Transform ch in g._transform.children)
				if (Down(ch.go, t, r, inactive, first))
					return true;
			return false;
		}

		internal List<Component> Search(Type t, int mode, bool inactive, bool first)
		{
			var r = new List<Component>();
			// The object called on is searched whether active or not, as in Unity.
			if (mode == 1)
			{
				if (!Scan(this, t, r, true, first) || !first)
					foreach (Transform ch in _transform.children)
						if (Down(ch.go, t, r, inactive, first))
							break;
			}
			else if (mode == 2)
			{
				for (Transform x = _transform; x is not null; x = x.parent_)
					if (Scan(x.go, t, r, inactive || x == _transform, first))
						break;
			}
			else
				Scan(this, t, r, true, first);
			return r;
		}

		internal static T[] Arr<T>(List<Component> l)
		{
			var a = new T[l.Count];
			for (int i = 0; i < a.Length; i++)
				a[i] = (T)(object)l[i];
			return a;
		}

		static Component First(List<Component> l)
		{
			return l.Count > 0 ? l[0] : null;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in comps)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in comps)
				if (c is T x)
					return x;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			return Arr<T>(Search(typeof(T), 0, true, false));
		}

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			return First(Search(type, 1, includeInactive, true));
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return Arr<T>(Search(typeof(T), 1, includeInactive, false));
		}

		public Component GetComponentInParent(Type type)
		{
			return First(Search(type, 2, false, true));
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return Arr<T>(Search(typeof(T), 2, includeInactive, false));
		}

		internal static bool Deliver(GameObject g, string methodName, object value)
		{
			if (!g.activeInHierarchy)
				return false;
			bool any = false;
			foreach (Component c in g.comps.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed)
					continue;
				Type t = c.GetType();
				MethodInfo m = value != null ? Runner.Method(t, methodName, 1, value.GetType()) ?? Runner.Method(t, methodName, 0) : Runner.Method(t, methodName, 0) ?? Runner.Method(t, methodName, 1);
				if (m == null)
					continue;
				any = true;
				Runner.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}

		static void NoReceiver(bool any, string methodName, SendMessageOptions options)
		{
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			NoReceiver(Deliver(this, methodName, value), methodName, options);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject g in all)
				if (g.activeInHierarchy && g._name == parts[0] && (!name.StartsWith("/") || g._transform.parent_ is null))
				{
					if (parts.Length == 1)
						return g;
					Transform t = g._transform.Find(parts[1]);
					if (t is not null && t.go.activeInHierarchy)
						return t.go;
				}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in all)
				if (g.tag == tag && g.activeInHierarchy)
					return g;
			return null;
		}

		/// <summary>
		/// An undefined tag gives an empty array here, where Unity throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return all.FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}
}
