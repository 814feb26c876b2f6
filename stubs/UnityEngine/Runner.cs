// Stand-in for the Unity engine: the player loop, driven frame by frame by the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Runner
	{
		internal sealed class Invocation
		{
			internal MonoBehaviour owner;
			internal string name;
			internal MethodInfo method;
			internal float due, rate;
			internal bool dead;
		}

		public static float FrameTime = 1f / 60f;
		public static bool QuitRequested;
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Behaviour> startQueue = new List<Behaviour>();
		internal static readonly List<Coroutine> routines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<Action> posts = new List<Action>();
		static readonly Dictionary<(Type, string, int, Type), MethodInfo> methods = new Dictionary<(Type, string, int, Type), MethodInfo>();

		public static void Frame()
		{
			// Frames run faster than real time: while a web transfer is under way, let real time pass too.
			if (WebTransfer.pending > 0)
				System.Threading.Thread.Sleep(2);
			Input.BeginFrame();
			Action[] p;
			lock (posts)
			{
				p = posts.ToArray();
				posts.Clear();
			}
			foreach (Action a in p)
				Guard(a);
			Time.Advance(FrameTime);
			while (Time.fixedDeltaTime > 0f && Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-5f)
			{
				Time._fixedTime += Time.fixedDeltaTime;
				Time.inFixed = true;
				RunStarts();
				Each("FixedUpdate");
				// Coroutines waiting on WaitForFixedUpdate resume here, before the 2D physics
				// step; in Unity they resume after the physics step.
				Resume(1);
				Guard(() => Physics2D.Step(Time.fixedDeltaTime));
				Time.inFixed = false;
			}
			RunStarts();
			Guard(SendMouseEvents);
			Each("Update");
			Resume(0);
			RunInvokes();
			Each("LateUpdate");
			Resume(2);
			for (int n = 0; n < 100 && destroyQueue.Exists(d => d.Value <= Time._time); n++)
			{
				List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(d => d.Value <= Time._time);
				destroyQueue.RemoveAll(d => d.Value <= Time._time);
				foreach (KeyValuePair<Object, float> d in due)
					Object.Kill(d.Key);
			}
			SceneManager.Process();
		}

		static GameObject mouseDownObject;

		// OnMouseDown / OnMouseUp / OnMouseUpAsButton for the 2D collider under the mouse, seen from the main camera.
		static void SendMouseEvents()
		{
			// Only press and release are handled here; Unity also sends OnMouseEnter, OnMouseOver,
			// OnMouseExit and OnMouseDrag, which this stub never sends.
			if (!Input.GetMouseButtonDown(0) && !Input.GetMouseButtonUp(0))
				return;
			Camera cam = Camera.main;
			Collider2D c = cam != null ? Physics2D.OverlapPoint(cam.ScreenToWorldPoint(Input.mousePosition)) : null;
			GameObject hit = c != null ? c.gameObject : null;
			if (Input.GetMouseButtonDown(0))
			{
				mouseDownObject = hit;
				if (hit != null)
					hit.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
			}
			if (Input.GetMouseButtonUp(0) && mouseDownObject != null)
			{
				GameObject down = mouseDownObject;
				mouseDownObject = null;
				down.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
				if (down == hit)
					down.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
			}
		}

		public static void Frames(int n)
		{
			for (int i = 0; i < n; i++)
				Frame();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				Frame();
			}
			return done();
		}

		public static void Reset()
		{
			// Teardown as in Unity: enabled behaviours hear OnDisable before OnDestroy.
			foreach (GameObject g in GameObject.all.ToArray())
				foreach (Component c in g.comps.ToArray())
				{
					if (c is Behaviour b && b.onEnabled && !c.destroyed)
					{
						b.onEnabled = false;
						Send(b, "OnDisable");
					}
					if (c.awoken && !c.destroyed)
						Send(c, "OnDestroy");
				}
			Object[] assets;
			lock (Object.assets)
				assets = new List<Object>(Object.assets).ToArray();
			foreach (Object o in assets)
				if (o is ScriptableObject)
					Send(o, "OnDestroy");
			foreach (GameObject g in GameObject.all)
			{
				g.destroyed = true;
				foreach (Component c in g.comps)
					c.destroyed = true;
			}
			lock (Object.assets)
			{
				foreach (Object o in Object.assets)
					o.destroyed = true;
				Object.assets.Clear();
			}
			GameObject.all.Clear();
			behaviours.Clear();
			startQueue.Clear();
			routines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			lock (posts)
				posts.Clear();
			FrameTime = 1f / 60f;
			QuitRequested = false;
			Time.Reset();
			SceneManager.Reset();
			Guard(Physics2D.ResetState);
			Input.ResetState();
			PlayerPrefs.Reload();
			Resources.Reset();
			lock (Debug.Lines)
				Debug.Lines.Clear();
		}

		public static void Pause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b is MonoBehaviour && !b.destroyed && b.go.activeInHierarchy)
					Send(b, message, arg);
		}

		internal static void Post(Action a)
		{
			lock (posts)
				posts.Add(a);
		}

		internal static void Guard(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static MethodInfo Method(Type t, string name, int argc, Type arg = null)
		{
			if (methods.TryGetValue((t, name, argc, arg), out MethodInfo m))
				return m;
			for (Type x = t; x != null && m == null; x = x.BaseType)
				foreach (MethodInfo mi in x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == argc && (arg == null || mi.GetParameters()[0].ParameterType.IsAssignableFrom(arg)))
					{
						m = mi;
						break;
					}
			return methods[(t, name, argc, arg)] = m;
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				object r = m.Invoke(target, args);
				// Any message method that returns an IEnumerator is started as a coroutine here,
				// Update included; Unity does not run Update, FixedUpdate or LateUpdate as
				// coroutines.
				if (r is IEnumerator e && target is MonoBehaviour mb)
					mb.StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static void Send(object target, string message, params object[] args)
		{
			MethodInfo m = Method(target.GetType(), message, args.Length, args.Length > 0 ? args[0]?.GetType() : null);
			if (m != null)
				Call(target, m, args.Length == 0 ? null : args);
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				Behaviour[] q = startQueue.ToArray();
				startQueue.Clear();
				foreach (Behaviour b in q)
					if (!b.started && b.onEnabled && !b.destroyed)
					{
						b.started = true;
						Send(b, "Start");
					}
			}
		}

		static void Each(string message)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b.started && b.onEnabled && !b.destroyed)
				{
					MethodInfo m = Method(b.GetType(), message, 0);
					if (m != null)
						Call(b, m, null);
				}
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (!owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, method = method };
			c.stack.Push(routine);
			routines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator e = c.stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception x)
				{
					Debug.LogException(x);
					c.done = true;
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					c.done = c.stack.Count == 0;
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator n)
				{
					c.stack.Push(n);
					continue;
				}
				if (y is Coroutine w && w.done)
					continue;
				c.wait = y;
				c.frame = Time.frameCount;
				if (y is WaitForSeconds s)
					c.until = Time.time + s.seconds;
				return;
			}
		}

		static bool Ready(Coroutine c, int phase)
		{
			object y = c.wait;
			if (y is WaitForEndOfFrame)
				return phase == 2;
			if (y is WaitForFixedUpdate)
				return phase == 1;
			if (phase != 0)
				return false;
			if (y is AsyncOperation a)
				return a.isDone;
			if (y is Coroutine w)
				return w.done;
			return Time.frameCount > c.frame && (!(y is WaitForSeconds) || Time._time >= c.until);
		}

		static void Resume(int phase)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.done || !Ready(c, phase))
					continue;
				if (c.owner.destroyed || !c.owner.go.activeInHierarchy)
					c.done = true;
				else
					Step(c);
			}
			routines.RemoveAll(c => c.done);
		}

		internal static void StopRoutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in routines)
				if (ReferenceEquals(c.owner, owner) && (match == null || match(c)))
					c.done = true;
		}

		internal static void Invoke(MonoBehaviour owner, string name, float time, float rate)
		{
			MethodInfo m = Method(owner.GetType(), name, 0);
			if (m == null)
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
			else
				invokes.Add(new Invocation { owner = owner, name = name, method = m, due = Time.time + time, rate = rate });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string name)
		{
			foreach (Invocation i in invokes)
				if (ReferenceEquals(i.owner, owner) && (name == null || i.name == name))
					i.dead = true;
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.dead || Time._time < i.due)
					continue;
				if (i.rate > 0f)
					i.due += i.rate;
				else
					i.dead = true;
				if (!i.owner.destroyed)
					Call(i.owner, i.method, null);
			}
			invokes.RemoveAll(i => i.dead || i.owner.destroyed);
		}
	}
}
