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

		public static AssetBundle LoadFromFile(string path, uint crc = 0, ulong offset = 0)
		{
			AssetBundle b = File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
			if (b != null)
				b.name = Path.GetFileName(path);
			return b;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0)
		{
			return new AssetBundleCreateRequest(LoadFromFile(path, crc, offset));
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0)
		{
			return new AssetBundleCreateRequest(LoadFromMemory(binary, crc));
		}

		public bool isStreamedSceneAssetBundle
		{
			get { return names.Exists(IsScene); }
		}

		public bool Contains(string name)
		{
			return Find(name) != null;
		}

		public string[] GetAllAssetNames()
		{
			return names.FindAll(n => !IsScene(n)).ToArray();
		}

		public string[] GetAllScenePaths()
		{
			return names.FindAll(IsScene).ToArray();
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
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

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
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

		public Object[] LoadAssetWithSubAssets(string name)
		{
			return LoadAssetWithSubAssets(name, typeof(Object));
		}

		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object
		{
			return Array.ConvertAll(LoadAssetWithSubAssets(name, typeof(T)), o => (T)o);
		}

		public Object[] LoadAssetWithSubAssets(string name, Type type)
		{
			return LoadAssetAsync(name, type).allAssets;
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name)
		{
			return LoadAssetAsync(name, typeof(Object));
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name)
		{
			return LoadAssetAsync(name, typeof(T));
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name, Type type)
		{
			return LoadAssetAsync(name, type);
		}

		public Object[] LoadAllAssets()
		{
			return LoadAllAssets(typeof(Object));
		}

		public T[] LoadAllAssets<T>() where T : Object
		{
			return Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o);
		}

		public Object[] LoadAllAssets(Type type)
		{
			List<Object> all = new List<Object>();
			foreach (string n in GetAllAssetNames())
				all.AddRange(LoadAssetAsync(n, type).allAssets);
			return all.ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			unloaded = true;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			assetBundle = bundle;
			Complete();
		}

		public AssetBundle assetBundle { get; private set; }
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

	public struct Hash128
	{
		readonly uint a, b, c, d;

		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3)
		{
			a = u32_0;
			b = u32_1;
			c = u32_2;
			d = u32_3;
		}

		public bool isValid
		{
			get { return (a | b | c | d) != 0; }
		}

		public static Hash128 Parse(string hashString)
		{
			string s = hashString.PadRight(32, '0');
			uint[] u = new uint[4];
			for (int i = 0; i < 4; i++)
				uint.TryParse(s.Substring(i * 8, 8), System.Globalization.NumberStyles.HexNumber, null, out u[i]);
			return new Hash128(u[0], u[1], u[2], u[3]);
		}

		public override string ToString()
		{
			return a.ToString("x8") + b.ToString("x8") + c.ToString("x8") + d.ToString("x8");
		}
	}

	public static class Caching
	{
		public static bool ready
		{
			get { return true; }
		}

		public static int expirationDelay { get; set; } = 12960000;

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

		public static bool IsVersionCached(string url, Hash128 hash)
		{
			return File.Exists(PathFor(url, hash.ToString()));
		}

		public static bool ClearCache()
		{
			if (Directory.Exists(Root))
				Directory.Delete(Root, true);
			return true;
		}

		public static bool CleanCache()
		{
			return ClearCache();
		}
	}
}
