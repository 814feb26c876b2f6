using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Asset bundles: the config's list (AppConfig.AssetBundlesList) plus those added by offers and
/// events. They download one at a time from AppConfig.BundleURL into the engine's cache, keyed by
/// version and checked by crc; a bundle something asks for goes first in the queue. Once the config
/// is loaded, every bundle is queued if the config forces the optional ones. Loads keep their bundle
/// open until UnloadAllAssetBundles. Failures reach the error callbacks as DOWNLOADING (no
/// download), AB_WRONG (not a valid bundle) or UNKNOW (no such bundle).
/// </summary>
public class ABManager : Singleton<ABManager>
{
	const string LEVELS_BUNDLE = "levels_";
	const int LEVELS_PER_BUNDLE = 5;

	public bool downloading, downloadingLevelsBundle;

	List<AssetBundleInfo> bundles = new List<AssetBundleInfo>();
	List<AssetBundleInfo> queue = new List<AssetBundleInfo>();
	Dictionary<string, ABError> errors = new Dictionary<string, ABError>();
	Dictionary<string, AssetBundle> opened = new Dictionary<string, AssetBundle>();
	bool listed;
	AssetBundleInfo current;
	WWW currentDownload;

	/// <summary>
	/// Nothing is waiting to download.
	/// </summary>
	public bool assetBundlesDownloaded
	{
		get { return queue.Count == 0; }
	}

	public float DownloadProgress
	{
		get
		{
			float progress = 0f;
			foreach (AssetBundleInfo info in Bundles)
				progress += GetDownloadProgressFor(info);
			return Bundles.Count > 0 ? progress / Bundles.Count : 1f;
		}
	}

	List<AssetBundleInfo> Bundles
	{
		get
		{
			if (!listed && Singleton<AppConfig>.Instance.AssetBundlesList != null)
			{
				listed = true;
				foreach (object item in Singleton<AppConfig>.Instance.AssetBundlesList)
				{
					Dictionary<string, object> d = item as Dictionary<string, object>;
					Register(d == null ? item as AssetBundleInfo : new AssetBundleInfo { name = (string)d["name"], version = Number(d, "version"), crc = (uint)Number(d, "crc"), order = (int)Number(d, "order") });
				}
			}
			return bundles;
		}
	}

	IEnumerator Start()
	{
		while (!Singleton<AppConfig>.Instance.ConfigLoaded)
			yield return null;
		DownloadAssetBundlesIfNeeded();
	}

	static int Number(Dictionary<string, object> d, string key)
	{
		object value;
		return d.TryGetValue(key, out value) ? (int)Convert.ToInt64(value) : 0;
	}

	static string URL(AssetBundleInfo info)
	{
		return AppConfig.BundleURL + AppConfig.Platform + "/" + info.name;
	}

	void Register(AssetBundleInfo info)
	{
		if (info == null || bundles.Contains(info))
			return;
		bundles.Add(info);
		info.downloaded = info.downloaded || Caching.IsVersionCached(URL(info), info.version);
	}

	/// <summary>
	/// Levels after those in the build come in bundles of five named after their first level
	/// (1-based): levels 31 to 35 are in "levels_31". Levels in the build have none.
	/// </summary>
	public static string GetAssetBundleName(int level)
	{
		return level > AppConfig.MaxLevelInBuild ? LEVELS_BUNDLE + ((level - 1) / LEVELS_PER_BUNDLE * LEVELS_PER_BUNDLE + 1) : null;
	}

	public AssetBundleInfo GetAssetBundleInfo(string assetBundleName)
	{
		return Bundles.Find(b => b.name == assetBundleName);
	}

	/// <summary>
	/// Makes the bundle known and queues it unless it is downloaded: first with priority, else
	/// after the others. A failed bundle is tried again.
	/// </summary>
	public void AddAssetBundle(AssetBundleInfo assetBundle, bool priority = true)
	{
		if (assetBundle == null)
			return;
		if (!Bundles.Contains(assetBundle))
			Register(assetBundle);
		errors.Remove(assetBundle.name);
		if (assetBundle.downloaded || !priority && queue.Contains(assetBundle))
			return;
		queue.Remove(assetBundle);
		queue.Insert(priority ? 0 : queue.Count, assetBundle);
		if (!downloading)
		{
			downloading = true;
			StartCoroutine(Download());
		}
	}

	/// <summary>
	/// Queues the bundles that failed again, and every bundle (the config's in their order, then the
	/// special offers') when the config forces the optional ones.
	/// </summary>
	public void DownloadAssetBundlesIfNeeded()
	{
		bool all = Singleton<AppConfig>.Instance.ForceOptionalAssetBundles;
		List<AssetBundleInfo> list = new List<AssetBundleInfo>(Bundles);
		list.Sort((a, b) => a.order.CompareTo(b.order));
		foreach (AssetBundleInfo info in list)
			if (all || errors.ContainsKey(info.name))
				AddAssetBundle(info, false);
		if (all)
			foreach (AssetBundleInfo info in Singleton<AppConfig>.Instance.GetSpecialOffersBundles())
				AddAssetBundle(info, false);
	}

	IEnumerator Download()
	{
		downloading = true;
		while (queue.Count > 0)
		{
			current = queue[0];
			downloadingLevelsBundle = current.name.StartsWith(LEVELS_BUNDLE);
			if (!current.downloaded)
			{
				currentDownload = WWW.LoadFromCacheOrDownload(URL(current), current.version, current.crc);
				yield return currentDownload;
				if (!string.IsNullOrEmpty(currentDownload.error))
					errors[current.name] = ABError.DOWNLOADING;
				else if (currentDownload.assetBundle == null)
					errors[current.name] = ABError.AB_WRONG;
				else
				{
					if (!opened.ContainsKey(current.name))
						opened[current.name] = currentDownload.assetBundle;
					foreach (AssetBundleInfo info in bundles)
						if (info.name == current.name && info.version == current.version)
							info.downloaded = true;
				}
			}
			queue.Remove(current);
		}
		current = null;
		currentDownload = null;
		downloading = downloadingLevelsBundle = false;
	}

	public float GetDownloadProgressFor(AssetBundleInfo assetBundle)
	{
		if (assetBundle == null || assetBundle.downloaded)
			return 1f;
		return current != null && current.name == assetBundle.name && currentDownload != null ? currentDownload.progress : 0f;
	}

	/// <summary>
	/// Gives the open bundle, downloading it first if needed (reporting progress) and opening it
	/// from the cache if it is not open.
	/// </summary>
	IEnumerator Open(AssetBundleInfo info, Action<AssetBundle> onOpened, Action<AssetBundleInfo, float> onProgress, Action<AssetBundleInfo, ABError> onError)
	{
		AssetBundle bundle = null;
		if (info != null)
		{
			AddAssetBundle(info);
			while (!info.downloaded && !errors.ContainsKey(info.name))
			{
				if (onProgress != null)
					onProgress(info, GetDownloadProgressFor(info));
				yield return null;
			}
			if (info.downloaded && !opened.TryGetValue(info.name, out bundle))
			{
				WWW cached = WWW.LoadFromCacheOrDownload(URL(info), info.version, info.crc);
				yield return cached;
				// Another load may have opened it meanwhile.
				if (!opened.TryGetValue(info.name, out bundle) && (bundle = cached.assetBundle) != null)
					opened[info.name] = bundle;
			}
		}
		ABError error;
		if (bundle != null)
		{
			if (onOpened != null)
				onOpened(bundle);
		}
		else if (onError != null)
			onError(info, info == null ? ABError.UNKNOW : errors.TryGetValue(info.name, out error) ? error : ABError.AB_WRONG);
	}

	/// <summary>
	/// Null while the bundle is not open; it is then opened in the background for a later call.
	/// </summary>
	public T LoadAsset<T>(string assetBundleName, string assetName) where T : Object
	{
		AssetBundle bundle;
		if (opened.TryGetValue(assetBundleName, out bundle))
			return bundle.LoadAsset<T>(assetName);
		StartCoroutine(Open(GetAssetBundleInfo(assetBundleName), null, null, null));
		return null;
	}

	public IEnumerator LoadAssetAsync<T>(string assetBundleName, string assetName, Action<T> onLoaded, Action<AssetBundleInfo, float> onProgress = null, Action<AssetBundleInfo, ABError> onError = null) where T : Object
	{
		return LoadAssetAsync<T>(GetAssetBundleInfo(assetBundleName), assetName, onLoaded, onProgress, onError);
	}

	public IEnumerator LoadAssetAsync<T>(AssetBundleInfo assetBundle, string assetName, Action<T> onLoaded, Action<AssetBundleInfo, float> onProgress = null, Action<AssetBundleInfo, ABError> onError = null) where T : Object
	{
		AssetBundle bundle = null;
		yield return Open(assetBundle, b => bundle = b, onProgress, onError);
		if (bundle == null)
			yield break;
		AssetBundleRequest request = bundle.LoadAssetAsync<T>(assetName);
		yield return request;
		onLoaded(request.asset as T);
	}

	public IEnumerator LoadAssetWithSubAssetsAsync<T>(string assetBundleName, string assetName, Action<T[]> onLoaded, Action<AssetBundleInfo, float> onProgress = null, Action<AssetBundleInfo, ABError> onError = null) where T : Object
	{
		AssetBundle bundle = null;
		yield return Open(GetAssetBundleInfo(assetBundleName), b => bundle = b, onProgress, onError);
		if (bundle == null)
			yield break;
		AssetBundleRequest request = bundle.LoadAssetWithSubAssetsAsync<T>(assetName);
		yield return request;
		onLoaded(Array.ConvertAll(Array.FindAll(request.allAssets, a => a is T), a => (T)a));
	}

	public IEnumerator LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive, Action<AssetBundleInfo, float> onProgress = null, Action<AssetBundleInfo, ABError> onError = null)
	{
		return LoadLevelAsync(GetAssetBundleInfo(assetBundleName), levelName, isAdditive, onProgress, onError);
	}

	/// <summary>
	/// As with a scene of the build, a single load first leaves the current scene for the empty
	/// "BufferScene" and frees the assets.
	/// </summary>
	public IEnumerator LoadLevelAsync(AssetBundleInfo assetBundle, string levelName, bool isAdditive, Action<AssetBundleInfo, float> onProgress = null, Action<AssetBundleInfo, ABError> onError = null)
	{
		if (!isAdditive)
		{
			yield return SceneManager.LoadSceneAsync("BufferScene");
			yield return ResourcesLoader.UnloadUnusedAssets();
		}
		AssetBundle bundle = null;
		yield return Open(assetBundle, b => bundle = b, onProgress, onError);
		if (bundle != null)
			yield return SceneManager.LoadSceneAsync(levelName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
	}

	public void UnloadAllAssetBundles()
	{
		foreach (AssetBundle bundle in opened.Values)
			bundle.Unload(false);
		opened.Clear();
	}
}
