// Stand-in for the Unity engine: Resources (TextAssets from the copied src/Resources, blank art, registered prefabs).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static void Register(string path, Object asset)
		{
			registered[path] = asset;
			if (asset is GameObject g && !g.asset)
			{
				bool was = g.activeInHierarchy;
				g.asset = true;
				if (was)
					GameObject.Deactivate(g);
			}
		}

		internal static void Reset()
		{
			registered.Clear();
			cache.Clear();
		}

		static string Root(string path)
		{
			return Path.Combine(AppContext.BaseDirectory, "Resources", path);
		}

		static IEnumerable<string> Files(string dir)
		{
			if (!Directory.Exists(dir))
				return new string[0];
			var l = new List<string>(Directory.GetFiles(dir));
			l.RemoveAll(f => f.EndsWith(".meta"));
			l.Sort(StringComparer.Ordinal);
			return l;
		}

		static TextAsset Text(string path)
		{
			string name = Path.GetFileName(path);
			foreach (string f in Files(Path.GetDirectoryName(Root(path))))
				if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
					return new TextAsset(File.ReadAllBytes(f));
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type t = systemTypeInstance;
			if (registered.TryGetValue(path, out Object o) && o)
			{
				if (t.IsInstanceOfType(o))
					return o;
				if (o is GameObject g && typeof(Component).IsAssignableFrom(t))
					return g.GetComponent(t);
			}
			string key = t.FullName + ":" + path;
			if (cache.TryGetValue(key, out o) && o)
				return o;
			o = null;
			// Besides TextAsset files, any concrete type with a parameterless constructor that is
			// not a GameObject, Component or ScriptableObject gets a new blank instance here,
			// where Unity would return null for a path with no asset.
			if (t.IsAssignableFrom(typeof(TextAsset)))
				o = Text(path);
			else if (!t.IsAbstract && !typeof(GameObject).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
				o = (Object)Activator.CreateInstance(t);
			if (o is not null)
			{
				o.name = Path.GetFileName(path);
				cache[key] = o;
			}
			return o;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// Loading finishes before the request is returned, whereas Unity's request completes
			// on a later frame.
			var r = new ResourceRequest { asset = Load(path, type) };
			r.Complete();
			return r;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			return (T[])LoadAll(path, typeof(T));
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			Type t = systemTypeInstance;
			var l = new List<Object>();
			string prefix = path.Length == 0 ? "" : path.TrimEnd('/') + "/";
			foreach (KeyValuePair<string, Object> p in registered)
				if (p.Key.StartsWith(prefix) && t.IsInstanceOfType(p.Value) && p.Value)
					l.Add(p.Value);
			if (t.IsAssignableFrom(typeof(TextAsset)))
				foreach (string f in Files(Root(path)))
					l.Add(Load(prefix + Path.GetFileNameWithoutExtension(f), typeof(TextAsset)));
			var a = Array.CreateInstance(t, l.Count);
			for (int i = 0; i < l.Count; i++)
				a.SetValue(l[i], i);
			return (Object[])a;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return (T[])Object.FindAll(typeof(T), true);
		}
	}
}
