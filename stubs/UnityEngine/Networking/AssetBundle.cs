// Stand-in for the Unity engine: asset bundles in a plain format of our own ("ASSETBUNDLE", then one asset or scene
// name a line, text assets as "name=base64"), their load requests, the bundle download cache and Hash128.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		const string Header = "ASSETBUNDLE";
		readonly List<string> names = new List<string>();
		readonly Dictionary<string, string> texts = new Dictionary<string, string>();
		bool unloaded;

		AssetBundle()
		{
		}

		internal static bool IsBundle(byte[] data)
		{
			string s = data == null ? "" : Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 16)).TrimStart('\uFEFF');
			return s.StartsWith(Header + "\n") || s.StartsWith(Header + "\r\n") || s == Header;
		}

		static bool IsScene(string name)
		{
			return name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase);
		}

		string Find(string name)
		{
			return names.Find(n => !IsScene(n) && (string.Equals(n, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(n), name, StringComparison.OrdinalIgnoreCase)));
		}

		/// <summary>
		/// The crc argument is ignored here, unlike Unity, which compares the content against the
		/// checksum before loading when crc is not zero.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0)
		{
			if (!IsBundle(binary))
				return null;
			AssetBundle b = new AssetBundle();
			try
			{
				foreach (string line in Encoding.UTF8.GetString(binary).TrimStart('\uFEFF').Split('\n'))
				{
					string n = line.Trim();
					int eq = n.IndexOf('=');
					if (eq > 0)
					{
						string value = Encoding.UTF8.GetString(Convert.FromBase64String(n.Substring(eq + 1)));
						n = n.Substring(0, eq);
						b.texts[n] = value;
					}
					if (n.Length > 0 && n != Header)
						b.names.Add(n);
				}
			}
			catch (FormatException)
			{
				return null;
			}
			return b;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			string n = unloaded ? null : Find(name);
			string text;
			if (n == null)
				return null;
			if (texts.TryGetValue(n, out text) && type.IsAssignableFrom(typeof(TextAsset)))
				return new TextAsset(text) { name = Path.GetFileNameWithoutExtension(n) };
			return Resources.Load(n, type) ?? Resources.Load(Path.GetFileNameWithoutExtension(n), type);
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name)
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			Object o = LoadAsset(name, type);
			return new AssetBundleRequest(o != null ? new[] { o } : new Object[0]);
		}

		/// <summary>
		/// This gives only the main asset, through the same lookup as LoadAssetAsync, unlike Unity,
		/// whose request lists the asset's sub-assets in allAssets too.
		/// </summary>
		public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name)
		{
			return LoadAssetAsync(name, typeof(T));
		}

		/// <summary>
		/// The argument is ignored and only later lookups are stopped, unlike Unity, which also
		/// destroys the objects already loaded from the bundle when unloadAllLoadedObjects is true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			unloaded = true;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest(Object[] assets)
		{
			allAssets = assets;
			Complete();
		}

		public Object[] allAssets { get; private set; }

		public Object asset
		{
			get { return allAssets.Length > 0 ? allAssets[0] : null; }
		}
	}

	public static class Caching
	{
		static string Root
		{
			get { return Path.Combine(Application.persistentDataPath, "UnityCache"); }
		}

		internal static string PathFor(string url, string version)
		{
			string name = url.Split('?')[0];
			return Path.Combine(Root, name.Substring(name.LastIndexOf('/') + 1) + "_" + version);
		}

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(PathFor(url, version.ToString()));
		}
	}
}
