using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// This script is used preload assets before switching to a different scene level.
/// It can report the current download progress using the OnDownloadProgressEvent callback.
/// It optionally reports the scene level changing progress after assets are loaded using the OnLoadProgressEvent callback.
/// </summary>
namespace ElmeNex.App.Utils
{
    /// <summary>
    /// Polls until the next level can load, reporting download progress, then optionally loads it.
    /// Subclasses supply the checks and the load calls.
    /// </summary>
    public abstract class WaitForNextLevel : MonoBehaviour {

        [System.Serializable]
        public class ProgressEvent : UnityEvent<float> { }

        [System.Serializable]
        public class FinishedEvent : UnityEvent { }

        public float CheckInterval = 0.1f;
        public bool LoadLevelAsync = false;
        public bool LoadLevelAdditive = false;

        public bool LoadLevelOnFinish = true;

        public bool SelfDestroyOnFinish = true;
        public float SelfDestroyDelay = 0.5f;

        public float DelayBeforeLevelLoad = 0f;

        [SerializeField]
        public ProgressEvent OnDownloadProgressEvent = new ProgressEvent();

        [SerializeField]
        public FinishedEvent OnDownloadFinishedEvent = new FinishedEvent();

        [SerializeField]
        public ProgressEvent OnLoadProgressEvent = new ProgressEvent();

        [SerializeField]
        public FinishedEvent OnLoadFinishedEvent = new FinishedEvent();

        public abstract bool CanLevelBeLoaded();

        protected abstract float GetNextLevelDownloadProgress();

        protected abstract AsyncOperation DoLoadLevelAdditiveAsync();

        protected abstract AsyncOperation DoLoadLevelAsync();

        protected abstract void DoLoadLevelAdditive();

        protected abstract void DoLoadLevel();

        protected abstract void AwakeImpl();

        private void Awake()
        {
            // Keeps the object alive through the scene switch so the load coroutine can finish.
            // DontDestroyOnLoad only works on a root object.
            DontDestroyOnLoad(this.gameObject);

            this.AwakeImpl();
        }


        private IEnumerator Start()
        {
            float downloadProgress = 0f;
            bool downloadNeeded = false;

            while (true)
            {
                // If the level is loadable on the first poll, no download events fire at all.
                downloadProgress = GetNextLevelDownloadProgress();

                if (CanLevelBeLoaded())
                {
                    // A closing 1 is sent only if the last reading was not already 1.
                    if (downloadNeeded && !downloadProgress.Equals(1f))
                    {
                        //We inform the download has finished with 100% of progress and only if there has been a progress
                        OnDownloadProgressEvent.Invoke(1f);
                    }

                    if (DelayBeforeLevelLoad > 0f)
                    {
                        yield return new WaitForSeconds(DelayBeforeLevelLoad);
                    }

                    if (downloadNeeded)
                    {
                        OnDownloadFinishedEvent.Invoke();
                    }

                    if (LoadLevelOnFinish)
                    {
                        // The coroutine waits DelayBeforeLevelLoad again. For example, 0.5 here
                        // gives 1 s in total before the load.
                        yield return LoadNextLevelCoroutine(DelayBeforeLevelLoad);
                    }

                    yield break;
                }

                if (!downloadNeeded)
                {
                    //The download has started
                    if (!downloadProgress.Equals(0f))
                    {
                        //We inform only if there is a real download
                        OnDownloadProgressEvent.Invoke(0f);
                    }

                    downloadNeeded = true;
                }

                OnDownloadProgressEvent.Invoke(downloadProgress);

                yield return new WaitForSeconds(CheckInterval);
            }
        }

        /// <summary>
        /// A negative delay means DelayBeforeLevelLoad is used. Use this when LoadLevelOnFinish is
        /// off.
        /// </summary>
        public void LoadNextLevelDelayed(float delayBeforeLoad = -1f)
        {
            StartCoroutine(LoadNextLevelCoroutine(delayBeforeLoad));
        }


        private IEnumerator LoadNextLevelCoroutine(float delayBeforeLoad = -1f)
        {
            var loadProgress = 0f;

            yield return new WaitForSeconds(delayBeforeLoad >= 0f ? delayBeforeLoad : DelayBeforeLevelLoad);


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

                    // A reading of 0 is skipped because the opening 0 was already sent.
                    if (!loadProgress.Equals(0f))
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
                yield return null;
            }

            // Load progress and finish events fire only in async mode. A synchronous load raises
            // none.
            if (LoadLevelAsync)
            {
                if (!loadProgress.Equals(1f))
                {
                    OnLoadProgressEvent.Invoke(1f);
                }

                OnLoadFinishedEvent.Invoke();
            }

            if (SelfDestroyOnFinish)
            {
                // The object survives scene loads, so without this it would stay alive afterwards.
                Destroy(this.gameObject, SelfDestroyDelay);
            }
        }
    }
}
