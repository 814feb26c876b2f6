// Stand-in for the iOS ReplayKit native plugin: screen recording is not available here.
namespace ElmeNex.Platform.iOS.ReplayKit
{
	public static class Binding
	{
		public static bool IsAvailable => false;
		public static bool IsRecording => false;
		public static bool HaveRecordingAvailable => false;
		public static bool PreviewDismissed => false;
		public static bool ErrorRecording => false;

		public static void StartRecording(bool enableMicrophone)
		{
		}

		public static void StopRecording()
		{
		}

		public static void Discard()
		{
		}

		public static void Preview()
		{
		}
	}
}
