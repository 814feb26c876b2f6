// Stand-in for the Unity engine: Time, advanced by the Runner's frames (not the wall clock).
namespace UnityEngine
{
	/// <summary>
	/// A static clock moved only by Advance, once per frame; each scaled step is capped at
	/// maximumDeltaTime, so Advance(0.5f) with the defaults adds 1/3, and inFixed switches time and
	/// deltaTime to the fixed-step values.
	/// </summary>
	public class Time
	{
		internal static float _time, _delta, _unscaledTime, _unscaledDelta, _fixedTime, _realtime;
		internal static int _frame;
		internal static bool inFixed;

		public static float time
		{
			get { return inFixed ? _fixedTime : _time; }
		}

		public static float deltaTime
		{
			get { return inFixed ? fixedDeltaTime : _delta; }
		}

		public static float unscaledTime
		{
			get { return _unscaledTime; }
		}

		public static float unscaledDeltaTime
		{
			get { return _unscaledDelta; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale { get; set; } = 1f;

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float realtimeSinceStartup
		{
			get { return _realtime; }
		}

		public static int frameCount
		{
			get { return _frame; }
		}

		internal static void Advance(float dt)
		{
			_frame++;
			_unscaledDelta = dt;
			_unscaledTime += dt;
			_realtime += dt;
			_delta = System.Math.Min(dt, maximumDeltaTime) * timeScale;
			_time += _delta;
		}

		internal static void Reset()
		{
			_time = _delta = _unscaledTime = _unscaledDelta = _fixedTime = _realtime = 0f;
			_frame = 0;
			inFixed = false;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			maximumDeltaTime = 1f / 3f;
		}
	}
}
