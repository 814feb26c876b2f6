using System;
using ElmeNex.App.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ElmeNex.App.Utils
{
    public sealed class WaitForNextLevelIdx : WaitForNextLevel
    {
        /// <summary>
        /// -1 means unset. It is only logged, and the coroutine still polls with it.
        /// </summary>
        public int WaitForLevelIdx = -1;

        protected override void AwakeImpl()
        {
            if (WaitForLevelIdx == -1)
            {
                Debug.LogError(string.Format("[WaitForNextLevelIdx] - Please provide a valid Index"));
            }

            // Worked example: a configured 2 becomes build index 3 when this starts in the scene
            // at build index 1. This runs once, from Awake.
            if(SceneManager.GetActiveScene().buildIndex == 1)
            {
                //Como el splashscreen se carga sin nada, desde build settings, le añadimos un nivel más para que no pete
                WaitForLevelIdx++;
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
}
