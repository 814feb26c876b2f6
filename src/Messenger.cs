/*
 * Each AddListener overload passes its typed delegate to Add, each RemoveListener to Remove, and
 * each Broadcast asks Get for the stored delegate as its own callback type and invokes it. They
 * share eventTable, which maps an event name to one multicast delegate whose listeners run in the
 * order added, and permanentMessages. A broadcast reaches only listeners added before it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// String-keyed event bus. Each event keeps one signature: a listener or broadcast with other
/// argument types is logged and skipped. Broadcasting an event without listeners and removing an
/// absent listener do nothing. Cleanup drops every event not marked as permanent.
/// </summary>
public static class Messenger
{
	/// <summary>
	/// One delegate shape per argument count, zero to four, with each type parameter made
	/// contravariant through in.
	/// </summary>
	public delegate void Callback();
	public delegate void Callback<in T>(T arg1);
	public delegate void Callback<in T, in U>(T arg1, U arg2);
	public delegate void Callback<in T, in U, in V>(T arg1, U arg2, V arg3);
	public delegate void Callback<in T, in U, in V, in X>(T arg1, U arg2, V arg3, X arg4);

	static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();
	static List<string> permanentMessages = new List<string>();

	/// <summary>
	/// Marking may come before any listener exists; a repeat mark adds nothing.
	/// </summary>
	public static void MarkAsPermanent(string eventType)
	{
		if (!permanentMessages.Contains(eventType))
			permanentMessages.Add(eventType);
	}

	public static void Cleanup()
	{
		// Keys are gathered first because removing from a Dictionary while enumerating its Keys
		// throws.
		List<string> toRemove = new List<string>();
		foreach (string eventType in eventTable.Keys)
		{
			if (!permanentMessages.Contains(eventType))
				toRemove.Add(eventType);
		}
		foreach (string eventType in toRemove)
			eventTable.Remove(eventType);
	}

	static void Add(string eventType, Delegate listener)
	{
		Delegate d;
		// An absent or null entry accepts any signature, so the first listener fixes the event's
		// delegate type.
		if (eventTable.TryGetValue(eventType, out d) && d != null && d.GetType() != listener.GetType())
		{
			Debug.LogError(string.Format("Messenger: listener for \"{0}\" has signature {1}, the event has {2}", eventType, listener.GetType(), d.GetType()));
			return;
		}
		// Combine with a null d yields the listener alone; a handler added twice runs twice per
		// broadcast.
		eventTable[eventType] = Delegate.Combine(d, listener);
	}

	static void Remove(string eventType, Delegate listener)
	{
		Delegate d;
		if (!eventTable.TryGetValue(eventType, out d) || d == null || d.GetType() != listener.GetType())
			return;
		// Remove drops only the last occurrence, so a handler added twice needs two removes.
		d = Delegate.Remove(d, listener);
		// Dropping the emptied key frees the name for a listener of another signature.
		if (d == null)
			eventTable.Remove(eventType);
		else
			eventTable[eventType] = d;
	}

	static T Get<T>(string eventType) where T : class
	{
		Delegate d;
		// Null comes back silently for no listeners and after a log for a mismatch, so callers
		// cannot tell the two apart.
		if (!eventTable.TryGetValue(eventType, out d) || d == null)
			return null;
		T callback = d as T;
		if (callback == null)
			Debug.LogError(string.Format("Messenger: broadcast of \"{0}\" as {1}, its listeners are {2}", eventType, typeof(T), d.GetType()));
		return callback;
	}

	public static void AddListener(string eventType, Callback handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T>(string eventType, Callback<T> handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T, U>(string eventType, Callback<T, U> handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T, U, V>(string eventType, Callback<T, U, V> handler)
	{
		Add(eventType, handler);
	}

	public static void AddListener<T, U, V, X>(string eventType, Callback<T, U, V, X> handler)
	{
		Add(eventType, handler);
	}

	public static void RemoveListener(string eventType, Callback handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T>(string eventType, Callback<T> handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T, U, V>(string eventType, Callback<T, U, V> handler)
	{
		Remove(eventType, handler);
	}

	public static void RemoveListener<T, U, V, X>(string eventType, Callback<T, U, V, X> handler)
	{
		Remove(eventType, handler);
	}

	public static void Broadcast(string eventType)
	{
		// The delegate is read once, so handlers added or removed during this broadcast affect
		// only later ones; a throwing listener stops those after it.
		Callback callback = Get<Callback>(eventType);
		if (callback != null)
			callback();
	}

	public static void Broadcast<T>(string eventType, T arg1)
	{
		Callback<T> callback = Get<Callback<T>>(eventType);
		if (callback != null)
			callback(arg1);
	}

	public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
	{
		Callback<T, U> callback = Get<Callback<T, U>>(eventType);
		if (callback != null)
			callback(arg1, arg2);
	}

	public static void Broadcast<T, U, V>(string eventType, T arg1, U arg2, V arg3)
	{
		Callback<T, U, V> callback = Get<Callback<T, U, V>>(eventType);
		if (callback != null)
			callback(arg1, arg2, arg3);
	}

	public static void Broadcast<T, U, V, X>(string eventType, T arg1, U arg2, V arg3, X arg4)
	{
		Callback<T, U, V, X> callback = Get<Callback<T, U, V, X>>(eventType);
		if (callback != null)
			callback(arg1, arg2, arg3, arg4);
	}
}
