/*
 * Keeps an object alive across scene loads while it waits for a streamed scene to become loadable,
 * reporting progress through UnityEvents. It then optionally loads the scene and destroys itself.
 * The base class runs the polling loop in Start and the loading coroutine. Two sealed subclasses
 * choose the scene by build index or by name and implement the abstract hooks. Listeners are
 * always sent a 0 before and a 1 after the values in between.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.SceneManagement;

namespace ElmeNex.App.Utils{

	public abstract class WaitForNextLevel : MonoBehaviour {
		[SerializeField]
		public ProgressEvent OnDownloadProgressEvent = new ProgressEvent();
		[SerializeField]
		public FinishedEvent OnDownloadFinishedEvent = new FinishedEvent();
		[SerializeField]
		public ProgressEvent OnLoadProgressEvent = new ProgressEvent();
		[SerializeField]
		public FinishedEvent OnLoadFinishedEvent = new FinishedEvent();

		/// <summary>
		/// The number of seconds between loadability checks while waiting.
		/// </summary>
		public float				CheckInterval			= 0.1f;	
		public bool					LoadLevelOnFinish		= true;
		public bool					LoadLevelAsync			= false;
		public bool					LoadLevelAdditive		= false;
		public float				DelayBeforeLevelLoad	= 0;
		public bool					SelfDestroyOnFinish		= true;
		public float				SelfDestroyDelay		= 0.5f;

		public abstract bool CanLevelBeLoaded();

		protected abstract float GetNextLevelDownloadProgress();
		protected abstract AsyncOperation DoLoadLevelAdditiveAsync();
		protected abstract AsyncOperation DoLoadLevelAsync();
		protected abstract void DoLoadLevelAdditive();
		protected abstract void DoLoadLevel();
		protected abstract void AwakeImpl();

		void Awake()
		{
			// DontDestroyOnLoad keeps this object alive while the loading coroutine runs through a
			// non-additive load it starts itself.
			DontDestroyOnLoad(gameObject);
			AwakeImpl();
		}

		IEnumerator Start() 
		{
			float downloadProgress	= 0;
			bool downloadNeeded		= false;
			while (true)
			{
				downloadProgress = GetNextLevelDownloadProgress();
				
				if (CanLevelBeLoaded()) 
				{

					// If the last progress reported was not 1, send a final 1 so listeners end
					// complete.
					if (downloadNeeded && !downloadProgress.Equals(1))
					{
						OnDownloadProgressEvent.Invoke(1);
					}
					if( DelayBeforeLevelLoad > 0 )
					{
						// LoadNextLevelCoroutine also waits DelayBeforeLevelLoad, so with 2
						// seconds there are about 4 seconds before the load starts.
						yield return new WaitForSeconds(DelayBeforeLevelLoad);
					}

					if (downloadNeeded)
					{
						OnDownloadFinishedEvent.Invoke();
					}
					
					if (LoadLevelOnFinish)
					{
						yield return LoadNextLevelCoroutine(DelayBeforeLevelLoad);
					}
					
					break; 
				}
				else
				{
					if (!downloadNeeded)
					{
						// On the first pass that is not ready, send a 0 first if progress has
						// already moved; for example, a first reading of 0.3 sends 0 and then 0.3.
						// The flag then makes the finished events fire later.
						if (!downloadProgress.Equals(0))
						{
							OnDownloadProgressEvent.Invoke(0);
						}
						downloadNeeded = true;
					}
					
					OnDownloadProgressEvent.Invoke(downloadProgress);				
					yield return new WaitForSeconds(CheckInterval);
				}
			}
		}	

		public void LoadNextLevelDelayed( float delayBeforeLoad = -1f )
		{
			StartCoroutine(LoadNextLevelCoroutine( delayBeforeLoad ));
		}

		IEnumerator LoadNextLevelCoroutine( float delayBeforeLoad = -1f )
		{
			float loadProgress	= 0;
			// A negative argument means DelayBeforeLevelLoad is used. For example,
			// LoadNextLevelDelayed() with the default -1 and a setting of 0.5 waits 0.5 seconds.
			yield return new WaitForSeconds( delayBeforeLoad >= 0f ? delayBeforeLoad : DelayBeforeLevelLoad );

			if (LoadLevelAsync)
			{
				AsyncOperation async = null;

				OnLoadProgressEvent.Invoke(loadProgress);

				if (LoadLevelAdditive)
				{
					async = DoLoadLevelAdditiveAsync();
				}
				else
				{
					async = DoLoadLevelAsync();
				}
			
				while (!async.isDone)
				{
					loadProgress = async.progress;
					// Progress is read every frame; zero readings are skipped because a 0 was
					// already sent before the load began.
					if (!loadProgress.Equals(0))
					{
						OnLoadProgressEvent.Invoke(loadProgress);
					}
					yield return null;
				}
			}
			else
			{
				if (LoadLevelAdditive)
				{
					DoLoadLevelAdditive();
				}
				else
				{
					DoLoadLevel(); 
				}		
				// A synchronous load reports no load events; those fire only on the async path
				// below.
				yield return null;
			}

			if (LoadLevelAsync)
			{
				if (!loadProgress.Equals(1))
				{
					OnLoadProgressEvent.Invoke(1);
				}
				OnLoadFinishedEvent.Invoke();
			}
			
			if (SelfDestroyOnFinish)
			{
				// The object is destroyed after SelfDestroyDelay seconds rather than at once.
				Destroy(gameObject, SelfDestroyDelay);
			}
		}

		[System.Serializable]
		public class ProgressEvent : UnityEvent<float> {}

		[System.Serializable]
		public class FinishedEvent : UnityEvent {}

	}

	public sealed class WaitForNextLevelIdx : WaitForNextLevel {
		/// <summary>
		/// -1 marks an unset index, and AwakeImpl logs an error for it.
		/// </summary>
		public int WaitForLevelIdx = -1;

		protected override void AwakeImpl()
		{
			if(WaitForLevelIdx == -1)
			{
				Debug.LogError(string.Format("[WaitForNextLevelIdx] - Please provide a valid Index"));
			}

			// When the active scene has build index 1, the target shifts by one, so 3 becomes 4.
			if( SceneManager.GetActiveScene().buildIndex == 1 ){
				WaitForLevelIdx += 1;
			}
		}

		public override bool CanLevelBeLoaded()
		{
			return Application.CanStreamedLevelBeLoaded(WaitForLevelIdx);
		}

		protected override float GetNextLevelDownloadProgress()
		{
			return Application.GetStreamProgressForLevel(WaitForLevelIdx);
		}

		protected override AsyncOperation DoLoadLevelAdditiveAsync()
		{
			return SceneManager.LoadSceneAsync(WaitForLevelIdx, LoadSceneMode.Additive);
		}

		protected override AsyncOperation DoLoadLevelAsync()
		{
			return SceneManager.LoadSceneAsync(WaitForLevelIdx);
		}

		protected override void DoLoadLevelAdditive()
		{
			SceneManager.LoadScene(WaitForLevelIdx, LoadSceneMode.Additive);
		}

		protected override void DoLoadLevel()
		{
			SceneManager.LoadScene(WaitForLevelIdx);
		}
	}

	public sealed class WaitForNextLevelName : WaitForNextLevel {
		public string WaitForLevelName = string.Empty;

		protected override void AwakeImpl()
		{
			if(string.IsNullOrEmpty(WaitForLevelName))
			{
				// An empty name is logged as an error, but waiting still goes ahead with it.
				Debug.LogError(string.Format("[WaitForNextLevelIdx] - Please provide a valid Level Name"));
			}
		}
		
		public override bool CanLevelBeLoaded()
		{
			return Application.CanStreamedLevelBeLoaded(WaitForLevelName);
		}
		
		protected override float GetNextLevelDownloadProgress()
		{
			return Application.GetStreamProgressForLevel(WaitForLevelName);
		}
		
		protected override AsyncOperation DoLoadLevelAdditiveAsync()
		{
			return SceneManager.LoadSceneAsync(WaitForLevelName, LoadSceneMode.Additive);
		}
		
		protected override AsyncOperation DoLoadLevelAsync()
		{
			return SceneManager.LoadSceneAsync(WaitForLevelName);
		}
		
		protected override void DoLoadLevelAdditive()
		{
			SceneManager.LoadScene(WaitForLevelName, LoadSceneMode.Additive);
		}
		
		protected override void DoLoadLevel()
		{
			SceneManager.LoadScene(WaitForLevelName);
		}
	}
}
