using UnityEngine;
using UnityStandardAssets.Water;

[RequireComponent (typeof(Water))]
public class OptimizeWater : MonoBehaviour {
	void Awake(){
		Water water = GetComponent <Water>();
		// Reflective water is used from MEDIUM up.
		water.waterMode = AppConfig.Instance.Quality >= QualityLevel.MEDIUM ? Water.WaterMode.Reflective : Water.WaterMode.Simple;
		// Below HIGH the texture size is halved, for example 512 becomes 128 only after two
		// halvings.
		water.textureSize = AppConfig.Instance.Quality == QualityLevel.HIGH ? water.textureSize : water.textureSize / 2;
	}
}
