using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElmeNex;

/// <summary>
/// Streams map pieces along camera Z. Each piece has a main range [minZ, maxZ]. It is preloaded
/// hidden within instantiateOffset ahead of travel, hidden within destroyOffset behind, and
/// unloaded beyond that.
/// </summary>
public class MapOptimizationDynamic : OptimizationManager {
	public float instantiateOffset = 120;
	public float destroyOffset = 60;
	/// <summary>
	/// The scroll limit is the last piece's maxZ minus this value.
	/// </summary>
	public float stopScrollOffset = 160;

	[System.Serializable]
	public class MapObjectOnDemand : ObjectOnDemand {
		public const float MIN_LIFETIME = 2f; // Because of an issue with Lightmaps, objects shouldn't be destroyed faster than 2 secs.
		public float minZ;
		public float maxZ;
		public bool waitAtLoad;
		public GameObject instantiatedObject;
		[HideInInspector]
		public float timeCreated;
		[System.NonSerialized]
		public bool loading = false;
		[System.NonSerialized]
		public MonoBehaviour coroutineContainer;
	}

	public MapDragLinear mapDragLinear;
	public bool debugZ = false;

	protected float posZ = -200;
	protected bool forward = true;
	protected bool lastForward = true;
	protected bool newForward = true;
    protected List<MapObjectOnDemand> sortedDynamicResources;
	public static bool FirstLoad {
		get;
		private set;
	}
	public static bool CameraInitialized {
		get;
		private set;
	}
	public static bool LoadedCorrectly {
		get;
		private set;
	}
	protected bool _startLoadCoroutine = false;
	protected bool _loadedCorrectly = false;
	protected bool _error = false;
	protected Coroutine _firstLoadCoroutine;
    protected GameObject clouds;
	public static AssetBundleInfo MaxAssetBundleNeeded {
		get;
		private set;
	}
	protected float cameraInitialPosition;
	protected bool loadingShowed = false;
	public MapObjectOnDemand[] dynamicResources;

	protected override void SetPath() {
		path += "Map/";
	}

	protected override void Awake () {
		base.Awake ();
		if (enabled) {
			FirstLoad = true;
			CameraInitialized = false;
            LoadedCorrectly = false;
            MaxAssetBundleNeeded = null;
            sortedDynamicResources = new List<MapObjectOnDemand>(dynamicResources);
            // Ascending maxZ, so the last element defines the scroll limit and the cloud position.
            // dynamicResources must not be empty.
            sortedDynamicResources.Sort((x, y) => x.maxZ.CompareTo(y.maxZ));
            foreach (MapObjectOnDemand resource in sortedDynamicResources)
            {
                // Each piece gets its own coroutine host, so Unload can stop that piece's load
                // without touching the others.
                resource.coroutineContainer = new GameObject(resource.name + "CouroutineCointainer").AddComponent<SortingLayerExposed>();
            }
			Messenger.AddListener("CameraDrag", OnCameraDrag);
			mapDragLinear.maxPos = sortedDynamicResources[sortedDynamicResources.Count - 1].maxZ - stopScrollOffset;
			mapDragLinear.RecalculateDragValues();

			if (quality == QualityLevel.VERY_LOW) {
				ChangeShaders(GameObject.Find("ModelsParent"));
			}
			// This waits until CameraInitialized is set by the first CameraDrag or by
			// OnUserInfoLoaded.
			_firstLoadCoroutine = StartCoroutine(FirstLoadCoroutine());
			Messenger.AddListener("UserInfoLoaded", OnUserInfoLoaded);
		}
	}

	void OnDestroy() {
		Messenger.RemoveListener("UserInfoLoaded", OnUserInfoLoaded);
		Messenger.RemoveListener("CameraDrag", OnCameraDrag);
	}

	void Update() {
		// The retry callback only raises the flag, and the load restarts here on the next frame.
		if (_startLoadCoroutine) {
			_firstLoadCoroutine = StartCoroutine(FirstLoadCoroutine());
			_startLoadCoroutine = false;
		}
	}

	IEnumerator FirstLoadCoroutine() {
		// Wait for camera to be initialized to load the initial assets
		while(!CameraInitialized) {
			yield return null;
		}
		cameraInitialPosition = mapDragLinear.GetInitialCameraPosition();
		// Remove initial resources that cannot be visualized at first
		for (int i = sortedDynamicResources.Count - 1; i >= 0; i--) 
		{
            // Drops pieces that start past the initial camera position and are not yet downloaded,
            // so scrolling stops at the content that is available.
            if (sortedDynamicResources[i].minZ > cameraInitialPosition && !ResourcesLoader.AssetIsDownloaded(path + sortedDynamicResources[i].name)) 
            {
				sortedDynamicResources.RemoveAt(i);
			}
		}
		// Add assetbundle of the higher resource
		MaxAssetBundleNeeded = null;
		AssetBundleInfo ab = null;
		// Because the list is sorted, MaxAssetBundleNeeded ends up as the bundle of the
		// highest-maxZ piece that has one.
		for (int i = 0; i < sortedDynamicResources.Count; ++i) {
			ab = ABManager.Instance.GetAssetBundleInfo(ResourcesLoader.GetAssetBundleForAsset (path + sortedDynamicResources[i].name));
			if (ab != null){ 
				MaxAssetBundleNeeded = ab;
				ABManager.Instance.AddAssetBundle(ab, false); // keep downloading if needed
			}
		}
		// Recomputed after the removals above. At least one piece must remain here.
		mapDragLinear.maxPos = sortedDynamicResources[sortedDynamicResources.Count - 1].maxZ - stopScrollOffset;
		mapDragLinear.RecalculateDragValues();
		mapDragLinear.ForceResetCameraPosition();
        // Clouds are loaded only once and reused when the load restarts.
        if (clouds == null)
        {
            yield return ResourcesLoader.LoadAsync<GameObject>("OnDemand/Map/Clouds", (GameObject asset) =>
            {
                if (asset != null)
                {
                    clouds = Instantiate(asset) as GameObject;
                }
            }, null, null);
        }
        if (clouds != null)
        {
            Vector3 cloudsPos = clouds.transform.position;
            cloudsPos.z = sortedDynamicResources[sortedDynamicResources.Count -1].maxZ;
            clouds.transform.position = cloudsPos;
        }

		// Refresh loop
		while(!_loadedCorrectly && !_error) {
			Refresh(FirstLoad, OnInitialLoadError, OnInitialLoadDownloadingProgress);
			yield return null;
		}
		if (!_error) {
			FirstLoad = false;
			LoadedCorrectly = true;
			loadingShowed = false;
		}
	}

	void OnInitialLoadError(AssetBundleInfo assetbundle, ABError error) {
		_error = true;

		// A download failure offers a retry that clears _error and restarts the load through
		// Update. Any other error shows the fatal overlay and stops loading.
		if (error == ABError.DOWNLOADING) {
			LoadedCorrectly = false;
			StopCoroutine(_firstLoadCoroutine);
			System.Action callback = () => {
				ABManager.Instance.DownloadAssetBundlesIfNeeded();
				Overlay.Instance.ShowAssetBundlesLoading();
				_startLoadCoroutine = true;
				_error = false;
			};
			LoadingInitial.Hide();
			Overlay.Instance.ShowRetryDownload(callback);
		}
		else {
			LoadedCorrectly = false;
			StopCoroutine(_firstLoadCoroutine);
			LoadingInitial.Hide();
			Overlay.Instance.ShowFatalError(false);
		}
	}

	void OnInitialLoadDownloadingProgress(AssetBundleInfo assetbundle, float progress) {
		// The overlay is shown at most once per load pass. loadingShowed is cleared when the load
		// completes.
		if (!LoadingInitial.IsShowed && !loadingShowed) {
			Overlay.Instance.ShowAssetBundlesLoading();
			loadingShowed = true;
		}
	}
	
	void OnUserInfoLoaded() {
		// Resets the load state and restarts the first load without waiting for a drag. Existing
		// coroutine hosts are reused.
		FirstLoad = true;
		CameraInitialized = true;
		LoadedCorrectly = false;
		MaxAssetBundleNeeded = null;
		_loadedCorrectly = false;
        sortedDynamicResources = new List<MapObjectOnDemand>(dynamicResources);
        sortedDynamicResources.Sort((x, y) => x.maxZ.CompareTo(y.maxZ));
        foreach (MapObjectOnDemand resource in sortedDynamicResources)
        {
            if (resource.coroutineContainer == null)
                resource.coroutineContainer = new GameObject(resource.name + "CouroutineCointainer").AddComponent<SortingLayerExposed>();
        }
		StopCoroutine(_firstLoadCoroutine);
		_firstLoadCoroutine = StartCoroutine(FirstLoadCoroutine());
    }

	void OnCameraDrag() {
		if (!CameraInitialized) {
			CameraInitialized = true;
		}
		// Drags refresh only after the initial load has succeeded.
		if (LoadedCorrectly) {
			Refresh(FirstLoad);
		}
	}

	bool Refresh(bool firstLoad, System.Action<AssetBundleInfo, ABError> onErrorCallback = null, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null) {
		// posZ still holds the previous Refresh position. Equal values count as forward.
		newForward = posZ <= MapController.instance.mapCamera.transform.position.z;
		// Direction changes only when two consecutive calls agree, so a one-frame reversal does
		// not flip the load zones.
		if (lastForward == newForward) {
			forward = lastForward;
		}
		lastForward = newForward;
		// During the first load, the initial camera position is used instead of the live camera.
		posZ = (firstLoad) ? mapDragLinear.GetInitialCameraPosition() : MapController.instance.mapCamera.transform.position.z;
		if (debugZ) {
			Debug.Log ("Camera Z = " + posZ.ToString ());
		}

		// This is an AND over every Activate and Load result, so any piece still loading
		// asynchronously keeps it false.
		_loadedCorrectly = true;
		foreach (MapObjectOnDemand resource in sortedDynamicResources) {
			// Main visualization range
			if (posZ >= resource.minZ && posZ <= resource.maxZ) {
				_loadedCorrectly &= Activate(resource, onErrorCallback, onDownloadProgressCallback);
			} else if (posZ < resource.minZ - instantiateOffset || posZ > resource.maxZ + instantiateOffset) {
				// Out of range, no matter the direction
				if (!firstLoad) {
					Unload(resource);
				}
			} else if ((forward && posZ < resource.minZ && posZ >= resource.minZ - instantiateOffset) || (!forward && posZ > resource.maxZ && posZ <= resource.maxZ + instantiateOffset)) {
				_loadedCorrectly &= Load(resource, onErrorCallback, onDownloadProgressCallback);
			} else if ((forward && posZ > resource.maxZ && posZ <= resource.maxZ + destroyOffset) || (!forward && posZ < resource.minZ && posZ >= resource.minZ - destroyOffset)) {
				// Resource should be deactivated because we step too far from it
				if (!firstLoad) {// prevent 1st time execution
					Deactivate(resource);
				}
			} else if ((forward && posZ > resource.maxZ + destroyOffset) || (!forward && posZ < resource.minZ - destroyOffset)) {
				// Resource should be deleted because it's too far from us
				if (!firstLoad) {// prevent 1st time execution
					Unload(resource);
				}
			}
		}
		return _loadedCorrectly;
	}

	bool Activate(MapObjectOnDemand obj, System.Action<AssetBundleInfo, ABError> onErrorCallback = null, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null) {
		// Returns false while a load is in flight, so the first-load loop keeps polling.
		if (obj.instantiatedObject == null && !obj.loading) {
			return Load(obj, onErrorCallback, onDownloadProgressCallback);
		} else if (obj.instantiatedObject != null && !obj.instantiatedObject.activeSelf) {
			obj.instantiatedObject.SetActive(true);
			return true;
		}
		return !obj.loading;
	}
	
	void Deactivate(MapObjectOnDemand obj) {
		if (obj.instantiatedObject != null && obj.instantiatedObject.activeSelf) {
			obj.instantiatedObject.SetActive(false);				    
		}
	}
	
	bool Load(MapOptimizationDynamic.MapObjectOnDemand obj, System.Action<AssetBundleInfo, ABError> onErrorCallback = null, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null)
	{
		// Allow load to unload automatically between 2 and MIN_LIFETIME secs
		if (obj.instantiatedObject != null || obj.loading) {
			// Restarting timeCreated here makes an Unload within MIN_LIFETIME only hide the
			// object.
			obj.timeCreated = Time.time;
			Deactivate(obj);
		}
		// Pieces with a quality value above the current one are never loaded and count as ready.
		if (obj.quality > quality) {
			return true;
		}
		if (!obj.loading && obj.instantiatedObject != null) {
			return true;
		}
		if (!obj.loading && obj.instantiatedObject == null) {
			// The synchronous path reports success immediately. The asynchronous path returns
			// false until a later Refresh finds the object instantiated.
			if (obj.waitAtLoad || AppConfig.Instance.Quality == QualityLevel.VERY_LOW) {
				System.Action<AssetBundleInfo, ABError> callback = onErrorCallback;
				return LoadMapModel(obj, null, callback);
			} else {
				obj.coroutineContainer.StartCoroutine(LoadMapModelAsync(obj, onErrorCallback, onDownloadProgressCallback));
				return false;
			}
		}
		return false;
	}

	void Unload(MapOptimizationDynamic.MapObjectOnDemand obj) {
		if (obj.instantiatedObject != null) {
			// Within MIN_LIFETIME of creation or of the last Load, the object is only hidden.
			if (Time.time > obj.timeCreated + MapObjectOnDemand.MIN_LIFETIME) {
				// Allow load to destroy objects after MIN_LIFETIME sec
				Destroy(obj.instantiatedObject);
			} else if (obj.instantiatedObject.activeSelf) {
				obj.instantiatedObject.SetActive(false);
			}
		} else if (obj.loading) {
			// Terminate loading task
			obj.coroutineContainer.StopAllCoroutines();
			obj.loading = false;
		}
	}

	bool LoadMapModel(MapObjectOnDemand resource, System.Action onDonwloadingCallback = null, System.Action<AssetBundleInfo, ABError> onErrorCallback = null) {
		resource.loading = true;
		GameObject mapModel = null;
        try
        {
            // Any exception from loading or instantiating counts as a failure and returns false.
            mapModel = Instantiate(ResourcesLoader.Load(path + resource.name)) as GameObject;
        }
        catch (System.Exception)
        {
            // A piece whose bundle is still downloading is polled again; any other failure is
            // reported.
            if (onErrorCallback != null && ResourcesLoader.AssetIsDownloaded(path + resource.name))
                onErrorCallback(null, ABError.UNKNOW);
        }
        if (mapModel == null)
        {
			resource.loading = false;
			return false;
		}
		mapModel.transform.SetParent(resource.parent, true);
		DynamicOptimizationElement optimizationElement = mapModel.GetComponent<DynamicOptimizationElement>();
		if (optimizationElement != null) {
			optimizationElement.Optimize(quality);
		}
		if (quality == QualityLevel.VERY_LOW) {
			ChangeShaders(mapModel);
		} else {
			MapController.instance.CurveMeshBounds(mapModel);
		}
		// Replaces any earlier instance, so a piece never holds two.
		Destroy(resource.instantiatedObject);
		resource.instantiatedObject = mapModel;
		resource.timeCreated = Time.time;
		// The object is visible only if the latest Refresh position lies in its main range, so
		// preloaded pieces stay hidden.
		resource.instantiatedObject.SetActive(GetActivationState(resource, posZ));
		resource.loading = false;
		return true;
	}

	IEnumerator LoadMapModelAsync(MapOptimizationDynamic.MapObjectOnDemand resource, System.Action<AssetBundleInfo, ABError> onErrorCallback, System.Action<AssetBundleInfo, float> onDownloadProgressCallback = null) {
		resource.loading = true;	
		Object assetLoaded = null;
		yield return StartCoroutine(ResourcesLoader.LoadAsync<Object>(path + resource.name, (Object _asset) => {
			assetLoaded = _asset;
		}, onErrorCallback, onDownloadProgressCallback));

		GameObject mapModel;
		// On failure, loading is cleared so a later Refresh can retry. Error reporting is left to
		// the loader's callback.
		if (assetLoaded != null) {
			mapModel = Instantiate(assetLoaded) as GameObject;
			mapModel.transform.SetParent(resource.parent, true);
		} else {
			resource.loading = false;
			yield break;
		}
		DynamicOptimizationElement optimizationElement = mapModel.GetComponent<DynamicOptimizationElement>();
		if (optimizationElement != null) {
			optimizationElement.Optimize(quality);
		}
		if (quality == QualityLevel.VERY_LOW) {
			ChangeShaders(mapModel);
		} else {
			MapController.instance.CurveMeshBounds(mapModel);
		}
		Destroy(resource.instantiatedObject);
		resource.instantiatedObject = mapModel;
		resource.timeCreated = Time.time;
		resource.instantiatedObject.SetActive(GetActivationState(resource, posZ));
		resource.loading = false;
	}
	
	bool GetActivationState(MapObjectOnDemand obj, float posZ)
	{
		if (posZ >= obj.minZ && posZ <= obj.maxZ) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Same mapping as MapOptimization.ChangeShaders. Shaders not listed are left unchanged.
	/// </summary>
	public void ChangeShaders(GameObject meshParent) {
		Renderer[] models = meshParent.GetComponentsInChildren<Renderer>();
		
		for (int i = 0; i < models.Length; ++i) {
			switch (models[i].material.shader.name) {
			case "ObleTia/Lightmapped/SingleTextureCurved":
			case "ObleTia/Lightmapped/SnowCurved":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTexture");
				break;
			case "ObleTia/Lightmapped/SingleTextureTransparentCurved":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparent");
				break;
			case "ObleTia/Lightmapped/SingleTextureTransparentFalloffCurved":
                models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparentFalloff");
				break;
            case "ObleTia/Lightmapped/SnowCurvedFalloff":
                models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparentFalloff");
                break;
			case "FX/CurvedWater":
				models[i].sharedMaterial.shader = Shader.Find("FX/Water");
				break;
			case "ObleTia/Unlit/TextureColoredCurved":
				models[i].sharedMaterial.shader = Shader.Find("Unlit/Texture");
				break;
			}
		}
	}
}
