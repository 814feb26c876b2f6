/*
 * Wraps Binding's screen recording in a MonoBehaviour: the public methods pass start, stop and
 * preview requests to Binding, and Update polls Binding's flags each frame to raise the matching
 * events. Sharing waits in a coroutine for a recording before asking Binding for the preview.
 * Destroying the component stops and discards any recording.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ElmeNex.Platform.iOS.ReplayKit
{
	/// <summary>
	/// ReplayKit controller.
	/// </summary>
	public sealed class ReplayKitController : MonoBehaviour
	{
		#region Events

		[Serializable]
		public class PreviewDismissed : UnityEngine.Events.UnityEvent {}

		#endregion

		#region Exposed events

        public PreviewDismissed OnPreviewDismissedEvent = new PreviewDismissed();

        public class ErrorRecording : UnityEngine.Events.UnityEvent {}
        public ErrorRecording OnErrorRecordingEvent = new ErrorRecording();

		#endregion

		/// <summary>
		/// checks if any event needs to be dispatched
		/// </summary>
		void Update()
		{
			if(Binding.IsAvailable)
			{
				if(Binding.PreviewDismissed)
				{
					OnPreviewDismissedEvent.Invoke();
				}
			}
			// This check sits outside the IsAvailable guard, so it is polled even where recording
			// is unsupported.
			if(Binding.ErrorRecording)
			{
				OnErrorRecordingEvent.Invoke ();
			}
		}

		/// <summary>
		/// Makes sure we clean up after ourselves when destroyed.
		/// </summary>
		void OnDestroy()
		{
			if(Binding.IsAvailable)
			{
				Binding.StopRecording();
				Binding.Discard();
			}
		}


		#region Static methods
		/// <summary>
		/// checks if the platform supports screen recording
		/// </summary>
		public static bool IsAvailable()
		{
			return Binding.IsAvailable;
		}

		#endregion

		#region Public interface
		/// <summary>
		/// Starts screen recording. 
		/// Pass <c>true</c> to record Microphone input.
		/// </summary>
		public void StartRecording(bool useMicrophone = false)
		{
			Binding.StartRecording(useMicrophone);
		}

		/// <summary>
		/// Stops the recording and brings up share options
		/// with ReplayKit.
		/// </summary>
		public void StopAndShare()
		{
			// When nothing is recording, this does nothing and no preview opens.
			if(Binding.IsRecording)
			{
				Binding.StopRecording();
				StartCoroutine(ShareVideo_c());
			}
		}

		/// <summary>
		/// Stops the recording.
		/// </summary>
		public void StopRecording()
		{
			if(Binding.IsRecording)
			{
				Binding.StopRecording();
			}
		}

		/// <summary>
		/// Brings up share options if a recording 
		/// was made earlier. If no recording is available this does nothing.
		/// This is used if you start and stop the recording manually.
		/// </summary>
		public void ShareVideo()
		{
			StartCoroutine(ShareVideo_c());
		}

		#endregion

		#region Private helpers
		private IEnumerator ShareVideo_c()
		{
			float time = 0;
			
			// Polls once per frame for up to two seconds of unscaled time, so the wait also ends
			// while Time.timeScale is 0.
			while(!Binding.HaveRecordingAvailable && time < 2)
			{
				yield return null;
				time += Time.unscaledDeltaTime;
			}
			
			// Runs even if the wait ran out without a recording.
			Binding.Preview();
		}
		#endregion
	}
}
