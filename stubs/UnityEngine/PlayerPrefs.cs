// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		static Dictionary<string, object> data;
		static readonly object gate = new object();

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		internal static void Reload()
		{
			lock (gate)
				data = null;
		}

		static Dictionary<string, object> Data
		{
			get
			{
				if (data != null)
					return data;
				data = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (KeyValuePair<string, string[]> p in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)))
						data[p.Key] = p.Value[0] == "i" ? int.Parse(p.Value[1], CultureInfo.InvariantCulture) : p.Value[0] == "f" ? float.Parse(p.Value[1], CultureInfo.InvariantCulture) : (object)p.Value[1];
				return data;
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (gate)
				return Data.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		static void Set(string key, object value)
		{
			lock (gate)
			{
				if (value == null)
					Data.Remove(key);
				else
					Data[key] = value;
				// Every set or delete writes the whole file straight away here, whereas Unity
				// keeps changes in memory until Save is called or the application quits.
				Save();
			}
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Get(key, defaultValue);
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Get(key, defaultValue);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Get(key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static bool HasKey(string key)
		{
			lock (gate)
				return Data.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Set(key, null);
		}

		public static void Save()
		{
			lock (gate)
			{
				var d = new Dictionary<string, string[]>();
				foreach (KeyValuePair<string, object> p in Data)
					d[p.Key] = p.Value is int i ? new[] { "i", i.ToString(CultureInfo.InvariantCulture) } : p.Value is float f ? new[] { "f", f.ToString("R", CultureInfo.InvariantCulture) } : new[] { "s", (string)p.Value };
				File.WriteAllText(FilePath, JsonSerializer.Serialize(d));
			}
		}
	}
}
