using UnityEngine;

public abstract class OptimizationManager : MonoBehaviour {

	public QualityLevel forcedQuality = QualityLevel.HIGH;
	public bool forceQuality;

	protected string path = "OnDemand/";
	public ObjectOnDemand[] resources;
	public DeactivateObjectInGame[] deactivateObjects;

	protected QualityLevel quality;

	protected virtual void Awake() {
		if (enabled) {

			SetPath();

			if (Debug.isDebugBuild) {
				if(!forceQuality)
					Debug.Log("GameOptimization AppConfig.Instance.Quality " + AppConfig.Instance.Quality);
				else
					Debug.Log("GameOptimization forcedQuality " + forcedQuality);
			}

			// An enabled forceQuality replaces the configured quality for this scene only.
			quality = forceQuality ? forcedQuality : AppConfig.Instance.Quality;

			for (int i = 0, count = resources.Length; i < count; i++) {
				// Levels are compared by enum order. A resource loads when its level is at or
				// below the current one, so HIGH-only items load only at HIGH.
				if (resources [i].quality <= quality) {
					InstanceResource (resources [i], path);
				}
			}

			// Objects whose minQuality is above the current level are switched off. Null entries
			// are skipped.
			foreach(DeactivateObjectInGame deact in deactivateObjects)
				if(deact.minQuality > quality && deact.obj != null)
					deact.obj.SetActive(false);
		} else {
			// A disabled manager removes itself in Awake, so nothing is loaded or deactivated.
			Destroy (this);
		}
	}

	protected virtual void Start() {
	}

	protected abstract void SetPath();

	public static void InstanceResource(ObjectOnDemand resource, string path){
		// A prefab must exist under a Resources folder at path + name.
		GameObject instancedResource = Instantiate(Resources.Load(path + resource.name)) as GameObject;
		instancedResource.transform.SetParent(resource.parent);
	}
}

[System.Serializable]
public class ObjectOnDemand {
	public string name;
	public Transform parent;
	public QualityLevel quality = QualityLevel.HIGH;
}

[System.Serializable]
public class DeactivateObjectInGame {
	public GameObject obj;
	public QualityLevel minQuality = QualityLevel.HIGH;
}
