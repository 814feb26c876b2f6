using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class ExtensionMethods
{
	public static T Last<T>(this IList<T> list)
	{
		return list[list.Count - 1];
	}

	public static T First<T>(this IList<T> list)
	{
		return list[0];
	}

	/// <summary>
	/// Picks one element with a chance proportional to its weight. With no positive weight every
	/// element is equally likely; an empty collection gives the default value.
	/// </summary>
	public static T RandomWeighted<T>(this IEnumerable<T> source, Func<T, float> weight)
	{
		List<T> items = new List<T>(source);
		if (items.Count == 0)
			return default(T);
		float[] weights = new float[items.Count];
		float total = 0f;
		for (int i = 0; i < items.Count; i++)
			total += weights[i] = Mathf.Max(0f, weight(items[i]));
		if (total <= 0f)
			return items[UnityEngine.Random.Range(0, items.Count)];
		float pick = UnityEngine.Random.Range(0f, total);
		int last = 0;
		for (int i = 0; i < items.Count; i++)
		{
			if (weights[i] <= 0f)
				continue;
			last = i;
			if (pick < weights[i])
				return items[i];
			pick -= weights[i];
		}
		return items[last];
	}

	/// <summary>
	/// Removes the "(Clone)" suffixes that Instantiate adds to the name.
	/// </summary>
	public static GameObject CleanName(this GameObject gameObject)
	{
		gameObject.name = gameObject.name.Replace("(Clone)", string.Empty).Trim();
		return gameObject;
	}

	/// <summary>
	/// Adds a component of the source's type and copies the source's fields into it.
	/// </summary>
	public static T AddComponent<T>(this GameObject gameObject, T source) where T : Component
	{
		T component = gameObject.AddComponent(source.GetType()) as T;
		for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != null; type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				field.SetValue(component, field.GetValue(source));
		}
		return component;
	}

	public static void DelayedAction(this MonoBehaviour behaviour, float delay, Action action)
	{
		behaviour.StartCoroutine(DelayedActionRoutine(delay, action));
	}

	static IEnumerator DelayedActionRoutine(float delay, Action action)
	{
		yield return new WaitForSeconds(delay);
		action();
	}

	/// <summary>
	/// Exponential low-pass filter: each value moves from the previous filtered value towards the
	/// reading by the given factor (0..1).
	/// </summary>
	public static List<float> GetLowPassFilteredCollection(this List<float> values, float factor)
	{
		List<float> filtered = new List<float>(values.Count);
		for (int i = 0; i < values.Count; i++)
			filtered.Add(i == 0 ? values[0] : Mathf.Lerp(filtered[i - 1], values[i], factor));
		return filtered;
	}

	/// <summary>
	/// Parses an enum member by name (any case), or gives the fallback.
	/// </summary>
	public static T ToEnum<T>(this string value, T fallback) where T : struct
	{
		T result;
		if (string.IsNullOrEmpty(value) || !Enum.TryParse(value, true, out result))
			return fallback;
		return result;
	}

	public static Vector3 ToPlane(this Vector3 point, SplineBase.Plane plane, bool inverse = false)
	{
		return SplineUtils.ToPlane(point, plane, inverse);
	}
}
