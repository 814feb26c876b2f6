// Stand-in for the Unity engine: AudioSource and AudioClip keep what is set and play nothing; a source plays from Play until Stop.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		bool paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			paused = false;
		}

		public void Stop()
		{
			isPlaying = paused = false;
			time = 0f;
		}

		public void Pause()
		{
			paused |= isPlaying;
			isPlaying = false;
		}

		public void UnPause()
		{
			isPlaying |= paused;
			paused = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}
}
