// Stand-in for the Unity engine: SceneManager and Scene (active scene, build list, loads at the end of the frame).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		readonly int h;

		internal Scene(int handle)
		{
			h = handle;
		}

		SceneManager.Data D
		{
			get
			{
				SceneManager.known.TryGetValue(h, out SceneManager.Data d);
				return d;
			}
		}

		public string name
		{
			get { return D?.name; }
		}

		public int buildIndex
		{
			get { return D?.index ?? -1; }
		}

		public override bool Equals(object other)
		{
			return other is Scene s && s.h == h;
		}

		public override int GetHashCode()
		{
			return h;
		}
	}

	public class SceneManager
	{
		internal sealed class Data
		{
			internal int handle, index;
			internal string name;
		}

		sealed class Load
		{
			internal string name;
			internal int index, frame;
			internal LoadSceneMode mode;
			internal AsyncOperation op;
		}

		/// <summary>
		/// The build list is fixed in this stub; Unity takes it from the project's build settings.
		/// </summary>
		internal static readonly string[] build = { "Loading", "Castle_Zone_Water", "GameLandscape" };
		internal static readonly Dictionary<int, Data> known = new Dictionary<int, Data>();
		static readonly List<Data> loaded = new List<Data>();
		static readonly List<Load> pending = new List<Load>();
		internal static Data active, dontDestroy;
		static int next;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager()
		{
			Reset();
		}

		static Data Make(string name, int index)
		{
			var d = new Data { handle = ++next, name = name, index = index };
			known[d.handle] = d;
			return d;
		}

		internal static void Reset()
		{
			known.Clear();
			loaded.Clear();
			pending.Clear();
			sceneLoaded = null;
			dontDestroy = Make("DontDestroyOnLoad", -1);
			active = Make(build[0], 0);
			loaded.Add(active);
		}

		public static Scene GetActiveScene()
		{
			return new Scene(active.handle);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Queue(sceneBuildIndex, null, mode, null);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Queue(-1, sceneName, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return Queue(sceneBuildIndex, null, mode, new AsyncOperation());
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return Queue(-1, sceneName, mode, new AsyncOperation());
		}

		static AsyncOperation Queue(int index, string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (name == null)
			{
				if (index < 0 || index >= build.Length)
				{
					Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
					return null;
				}
				name = build[index];
			}
			else
				index = Array.IndexOf(build, name);
			pending.Add(new Load { name = name, index = index, mode = mode, op = op, frame = Time.frameCount });
			return op;
		}

		internal static void Process()
		{
			foreach (Load l in pending.ToArray())
			{
				if (l.op != null && (Time.frameCount <= l.frame || !l.op.allowSceneActivation))
				{
					if (Time.frameCount > l.frame)
						l.op.prog = 0.9f;
					continue;
				}
				pending.Remove(l);
				Data d = Make(l.name, l.index);
				if (l.mode == LoadSceneMode.Single)
				{
					foreach (GameObject g in GameObject.all.ToArray())
						if (g._transform.parent_ is null && !g.asset && g.sceneHandle != dontDestroy.handle)
							Object.Kill(g);
					loaded.Clear();
					loaded.Add(d);
					active = d;
					// Unity also raises activeSceneChanged and sceneUnloaded on a single load;
					// this stub has neither event.
					Runner.Broadcast("OnLevelWasLoaded", l.index);
				}
				else
					loaded.Add(d);
				Runner.Guard(() => sceneLoaded?.Invoke(new Scene(d.handle), l.mode));
				l.op?.Complete();
			}
		}
	}
}
