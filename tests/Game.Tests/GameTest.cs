using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host's part for one test: a fresh data folder, clean PlayerPrefs and an empty world.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Runner.Reset();
		Messenger.Cleanup();
		// As the start does: the code's own CDN setting points at this machine, so no request leaves it.
		PlayerPrefs.SetString("S3_PREFIX", "http://127.0.0.1:9/");
	}

	public virtual void Dispose()
	{
		Runner.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}

	protected static T Make<T>(string name = null, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name ?? typeof(T).Name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}
}
