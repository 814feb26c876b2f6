// Stand-in for the Unity engine: Application (paths, platform, language) and its enums.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8, Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
		Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
		ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public class Application
	{
		static string Dir(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath
		{
			get
			{
				// Unlike Unity's fixed per-platform folder, the path here comes from
				// GAME_DATA_PATH, or else a GameData folder under the temp path, and the folder is
				// created on each read.
				string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				return Dir(string.IsNullOrEmpty(p) ? Path.Combine(Path.GetTempPath(), "GameData") : p);
			}
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isWebPlayer
		{
			get { return false; }
		}

		/// <summary>
		/// Always Android, whatever machine runs the stub.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static string identifier
		{
			get { return "com.game.app"; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static bool CanStreamedLevelBeLoaded(int levelIndex)
		{
			return levelIndex >= 0 && levelIndex < SceneManager.build.Length;
		}

		public static bool CanStreamedLevelBeLoaded(string levelName)
		{
			return Array.IndexOf(SceneManager.build, levelName) >= 0;
		}

		public static float GetStreamProgressForLevel(int levelIndex)
		{
			return 1f;
		}

		public static float GetStreamProgressForLevel(string levelName)
		{
			return 1f;
		}

		/// <summary>
		/// Only logs the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Runner.QuitRequested = true;
			Debug.Log("Application.Quit");
		}

		public static void ExternalEval(string script)
		{
		}
	}
}
