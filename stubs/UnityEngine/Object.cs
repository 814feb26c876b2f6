// Stand-in for the Unity engine: Object (identity, destroyed-as-null, Destroy, Instantiate with field copy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal static readonly HashSet<Object> assets = new HashSet<Object>();
		internal int id = Interlocked.Increment(ref lastId);
		internal bool destroyed;
		internal string _name = "";

		public Object()
		{
			if (!(this is GameObject || this is Component))
				lock (assets)
					assets.Add(this);
		}

		public string name
		{
			get { return this is Component c && c.go is not null ? c.go._name : _name; }
			set
			{
				if (this is Component c && c.go is not null)
					c.go._name = value;
				else
					_name = value;
			}
		}

		public int GetInstanceID()
		{
			return id;
		}

		public override int GetHashCode()
		{
			return id;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
				return false;
			return Same(this, other as Object);
		}

		public override string ToString()
		{
			return destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		static bool Same(Object a, Object b)
		{
			if (a is null)
				return b is null || b.destroyed;
			if (b is null)
				return a.destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b)
		{
			return Same(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !Same(a, b);
		}

		public static implicit operator bool(Object exists)
		{
			return !Same(exists, null);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj)
				Runner.destroyQueue.Add(new KeyValuePair<Object, float>(obj, t > 0f ? Time.time + t : float.NegativeInfinity));
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
		{
			// allowDestroyingAssets is ignored, so any Object in the assets set is destroyed.
			// Unity refuses, with an error, to destroy a project asset unless the flag is true.
			Kill(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component)?.go;
			if (g is null)
				return;
			if (g.transform.parent is not null)
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			else
				g.sceneHandle = SceneManager.dontDestroy.handle;
		}

		internal static void Kill(Object o)
		{
			if (o is null || o.destroyed)
				return;
			if (o is GameObject g)
				GameObject.KillTree(g);
			else if (o is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c)
			{
				if (c is Behaviour b && b.onEnabled)
				{
					b.onEnabled = false;
					Runner.Send(b, "OnDisable");
				}
				if (c.awoken && !c.destroyed)
					Runner.Send(c, "OnDestroy");
				GameObject.Bury(c);
				c.go.comps.Remove(c);
			}
			else
			{
				o.destroyed = true;
				lock (assets)
					assets.Remove(o);
				if (o is ScriptableObject)
				{
					Runner.Send(o, "OnDisable");
					Runner.Send(o, "OnDestroy");
				}
			}
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, null, false, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Clone(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Clone(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Clone(original, null, false, position, rotation);
		}

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.go;
			if (src is null)
			{
				// An Object that is neither a GameObject nor a Component is copied with
				// MemberwiseClone. Every field, serialized or not, is copied shallowly, so
				// reference fields such as lists stay shared with the original. Unity's
				// Instantiate copies through serialization and gives the copy its own serialized
				// lists and serializable objects.
				Object copy = (Object)original.MemberwiseClone();
				copy.id = Interlocked.Increment(ref lastId);
				copy._name = original.name + "(Clone)";
				lock (assets)
					assets.Add(copy);
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneNode(src, map);
			foreach (KeyValuePair<Object, Object> p in map)
				if (p.Key is Component c && !(c is Transform))
					CopyFields(c, p.Value, map, 0);
			root._name = src._name + "(Clone)";
			root.asset = true;
			Transform s = src.transform, t = root.transform;
			if (s.parent is not null && (parent is null || worldStays))
			{
				t.localPosition = s.position;
				t.localRotation = s.rotation;
				t.localScale = s.lossyScale;
			}
			if (parent is not null)
				t.SetParent(parent, worldStays);
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			root.asset = false;
			GameObject.Activate(root);
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneNode(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.transform is RectTransform, src._name);
			g.tag = src.tag;
			g.layer = src.layer;
			g.active = src.active;
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.CopyFrom(src.transform);
			foreach (Component c in src.comps)
			{
				if (c is Transform)
					continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b)
					((Behaviour)n)._enabled = b._enabled;
				g.Attach(n);
				map[c] = n;
			}
			foreach (Transform ch in src.transform.children)
			{
				Transform n = CloneNode(ch.go, map).transform;
				n.parent_ = g.transform;
				g.transform.children.Add(n);
			}
			return g;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] Fields(Type t)
		{
			if (fieldCache.TryGetValue(t, out FieldInfo[] r))
				return r;
			var l = new List<FieldInfo>();
			for (Type x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(Behaviour) && x != typeof(Component) && x != typeof(Object) && x != typeof(object); x = x.BaseType)
				foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (x.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField))))
						l.Add(f);
			return fieldCache[t] = l.ToArray();
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
				if (CopyValue(f.GetValue(src), f.FieldType, map, depth, out object v))
					f.SetValue(dst, v);
		}

		static bool CopyValue(object v, Type t, Dictionary<Object, Object> map, int depth, out object r)
		{
			r = v;
			if (typeof(Delegate).IsAssignableFrom(t) || v is Delegate || depth > 8)
				return false;
			if (v == null || t.IsValueType || t == typeof(string))
				return true;
			if (v is Object o)
			{
				if (map.TryGetValue(o, out Object m))
					r = m;
				return true;
			}
			Type e = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (e != null)
			{
				if (e.IsValueType || e == typeof(string))
				{
					r = t.IsArray ? ((Array)v).Clone() : Activator.CreateInstance(t, v);
					return true;
				}
				var src = (IList)v;
				IList n = t.IsArray ? Array.CreateInstance(e, src.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < src.Count; i++)
				{
					if (!CopyValue(src[i], e, map, depth + 1, out object x))
						return false;
					if (t.IsArray)
						n[i] = x;
					else
						n.Add(x);
				}
				r = n;
				return true;
			}
			t = v.GetType();
			if (t.Assembly != typeof(Object).Assembly && (!t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace != null && t.Namespace.StartsWith("System")))
				return false;
			r = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, r, map, depth + 1);
			return true;
		}

		// Like Unity's serializer, a new component's serialized strings, arrays, lists and serializable objects are never null.
		internal static void InitSerialized(object o, int depth)
		{
			if (depth > 7 || o.GetType().Assembly == typeof(Object).Assembly)
				return;
			foreach (FieldInfo f in Fields(o.GetType()))
			{
				Type t = f.FieldType;
				if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsValueType || t.IsAbstract || t.IsInterface)
					continue;
				object v = null;
				if (t == typeof(string))
					v = "";
				else if (t.IsArray)
					v = t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
				else if (t.IsGenericType)
					v = t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t) : null;
				else if ((t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"))) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					v = Activator.CreateInstance(t);
					InitSerialized(v, depth + 1);
				}
				if (v != null)
					f.SetValue(o, v);
			}
		}

		internal static List<T> LiveComponents<T>() where T : class
		{
			var r = new List<T>();
			foreach (GameObject g in GameObject.all)
				if (g.activeInHierarchy)
					foreach (Component c in g.comps)
						if (c is T x)
							r.Add(x);
			return r;
		}

		static List<Object> Found(Type type, bool all)
		{
			var r = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
				foreach (GameObject g in GameObject.all)
					if (all || g.activeInHierarchy)
					{
						if (type.IsInstanceOfType(g))
							r.Add(g);
						foreach (Component c in g.comps)
							if (type.IsInstanceOfType(c))
								r.Add(c);
					}
			if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
				lock (assets)
					foreach (Object o in assets)
						if (type.IsInstanceOfType(o) && (all || o is ScriptableObject))
							r.Add(o);
			return r;
		}

		internal static Object[] FindAll(Type type, bool all)
		{
			List<Object> l = Found(type, all);
			var a = Array.CreateInstance(type, l.Count);
			for (int i = 0; i < l.Count; i++)
				a.SetValue(l[i], i);
			return (Object[])a;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return FindAll(type, false);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindAll(typeof(T), false);
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> l = Found(type, false);
			return l.Count > 0 ? l[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
