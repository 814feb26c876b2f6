using UnityEngine;
using System.Collections;

/// <summary>
/// Assets are resolved by file name only. Names listed in AppConfig.ResourcesInAssetBundles come
/// from asset bundles, and everything else comes from the Resources folder.
/// </summary>
public static class ResourcesLoader
{
	public static bool AssetIsDownloaded(string path)
	{
		// Check if it's a resource inside an AssetBundle
		bool Downloaded = true;
        // Only the last path segment is looked up, so "Characters/Hero" checks "Hero". A path with
        // no '/' is used whole.
        string AssetName = (path.Contains("/")) ? path.Substring(path.LastIndexOf("/") + 1) : path;
        
        if (Singleton<AppConfig>.Instance.ResourcesInAssetBundles.ContainsKey(AssetName))
		{
            AssetBundleInfo ABInfo = Singleton<ABManager>.Instance.GetAssetBundleInfo(Singleton<AppConfig>.Instance.ResourcesInAssetBundles[AssetName]);

            // An asset not mapped to a bundle counts as downloaded. A mapped one counts only once
            // its bundle info exists and is marked downloaded.
            Downloaded = ABInfo != null && ABInfo.downloaded;
        }

		return Downloaded;
	}

	public static Object Load(string path)
	{
        string AssetName = (path.Contains("/")) ? path.Substring(path.LastIndexOf("/") + 1) : path;

        // A path ending in '/' yields an empty name and loads nothing.
        if (string.IsNullOrEmpty(AssetName) || string.IsNullOrEmpty(path))
        {
            return null;
        }
        else
		{
			// Check if it's a resource inside an AssetBundle
			if (Singleton<AppConfig>.Instance.ResourcesInAssetBundles.ContainsKey(AssetName))
			{
				if (AssetIsDownloaded(AssetName))
				{
                    return Singleton<ABManager>.Instance.LoadAsset<Object>(Singleton<AppConfig>.Instance.ResourcesInAssetBundles[AssetName], AssetName);
				}
				else
				{
                    return null;
				}
			}
			else // Try to load it from Resources folder
			{
				Object obj = Resources.Load(path);

                return obj;
			}
		}
	}
    
    public static IEnumerator LoadAsync(string path, System.Action<Object> onDonwloadedCallback, System.Action<AssetBundleInfo, ABError> onErrorCallback = null, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null)
    {
        string AssetName = (path.Contains("/")) ? path.Substring(path.LastIndexOf("/") + 1) : path;

		if (string.IsNullOrEmpty(AssetName) || string.IsNullOrEmpty(path))
        {
			if (onErrorCallback != null)
				onErrorCallback(null, ABError.UNKNOW);

			// This returns null instead of an enumerator, so callers must check the result before
			// starting it as a coroutine.
			return null;
        }

        if (Singleton<AppConfig>.Instance.ResourcesInAssetBundles.ContainsKey(AssetName))
        {
            return Singleton<ABManager>.Instance.LoadAssetAsync<Object>(Singleton<AppConfig>.Instance.ResourcesInAssetBundles[AssetName], AssetName, onDonwloadedCallback, onDownloadProgressCallback, onErrorCallback);
        }
        else
        {
            // The Resources fallback never raises onErrorCallback. A missing asset reaches the
            // callback as null.
            return LoadAsyncCoroutine<Object>(Resources.LoadAsync(path), onDonwloadedCallback);
        }
    }

    public static IEnumerator LoadAsync<T>(string path, System.Action<T> onDonwloadedCallback, System.Action<AssetBundleInfo, ABError> onErrorCallback = null, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null) where T : Object
    {
		string AssetName = (path.Contains("/")) ? path.Substring(path.LastIndexOf("/") + 1) : path;

		if (string.IsNullOrEmpty(AssetName) || string.IsNullOrEmpty(path))
        {
			if (onErrorCallback != null)
				onErrorCallback(null, ABError.UNKNOW);

			return null;
        }

		if (Singleton<AppConfig>.Instance.ResourcesInAssetBundles.ContainsKey(AssetName))
        {
            return Singleton<ABManager>.Instance.LoadAssetAsync<T>(Singleton<AppConfig>.Instance.ResourcesInAssetBundles[AssetName], AssetName, onDonwloadedCallback, onDownloadProgressCallback, onErrorCallback);
        }
		else
		{
			return LoadAsyncCoroutine<T>(Resources.LoadAsync<T>(path), onDonwloadedCallback);
		}
	}

    public static IEnumerator LoadAllAsync<T>(string path, System.Action<T[]> doneCallback, System.Action<AssetBundleInfo, ABError> onErrorCallback = null, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null) where T : Object
    {
        string resourceName = (path.Contains("/")) ? path.Substring(path.LastIndexOf("/") + 1) : path;

        if (string.IsNullOrEmpty(resourceName) || string.IsNullOrEmpty(path))
        {
			if (onErrorCallback != null)
				onErrorCallback(null, ABError.UNKNOW);

            // Unlike LoadAsync, a bad path ends the enumerator, so the result can always be
            // started.
            yield break;
        }

        if (Singleton<AppConfig>.Instance.ResourcesInAssetBundles.ContainsKey(resourceName))
        {
            if (AssetIsDownloaded(resourceName))
            {
                yield return Singleton<ABManager>.Instance.LoadAssetWithSubAssetsAsync<T>(Singleton<AppConfig>.Instance.ResourcesInAssetBundles[resourceName], resourceName, doneCallback, onDownloadProgressCallback, onErrorCallback);

			}
			else
			{
				// The callback gets null and no error callback is raised.
				doneCallback(null);
			}
        }
        else
        {
            doneCallback(Resources.LoadAll<T>(path));

            yield break;
        }
    }

    public static AsyncOperation UnloadUnusedAssets()
    {
        // The returned operation tracks only the Resources sweep, which starts after the bundles
        // are unloaded.
        Singleton<ABManager>.Instance.UnloadAllAssetBundles();

        return Resources.UnloadUnusedAssets();
    }

    public static void UnloadAsset(Object assetToUnload)
    {
        Resources.UnloadAsset(assetToUnload);
    }
    
    // Get AssetBundle name for asset
    public static string GetAssetBundleForAsset(string path)
    {
        string AssetName = (path.Contains("/")) ? path.Substring(path.LastIndexOf("/") + 1) : path;

        if (Singleton<AppConfig>.Instance.ResourcesInAssetBundles.ContainsKey(AssetName))
            return Singleton<AppConfig>.Instance.ResourcesInAssetBundles[AssetName];
        else
            return null;
    }

    private static IEnumerator LoadAsyncCoroutine<T>(ResourceRequest routine, System.Action<T> onDonwloadedCallback) where T : Object
    {
        yield return routine;

        // Yielding the request waits until loading completes. The asset is null when missing or
        // not a T.
        onDonwloadedCallback(routine.asset as T);
    }
}
