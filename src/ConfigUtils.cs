using System.Collections.Generic;

/// <summary>
/// Reads the remote config (the MiniJSON dictionary) for AppConfig.ParseConfig, and compares the
/// parsed values.
/// </summary>
public static class ConfigUtils
{
	#region Getters
	// The getters that AppConfig.ParseConfig calls go here.
	#endregion

	#region Comparers
	/// <summary>
	/// Same keys with equal values, in any order; two nulls are equal.
	/// </summary>
	public static bool CompareSimpleDict<K, V>(Dictionary<K, V> a, Dictionary<K, V> b)
	{
		if (a == null || b == null)
			return a == b;
		if (a.Count != b.Count)
			return false;
		V value;
		foreach (KeyValuePair<K, V> entry in a)
		{
			if (!b.TryGetValue(entry.Key, out value) || !EqualityComparer<V>.Default.Equals(entry.Value, value))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Same length with equal elements in the same order; two nulls are equal.
	/// </summary>
	public static bool CompareArrays<T>(T[] a, T[] b)
	{
		if (a == null || b == null)
			return a == b;
		if (a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
		{
			if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
				return false;
		}
		return true;
	}
	#endregion
}
