using System.Collections.Generic;
using UnityEngine;
using ElmeNex;

/// <summary>
/// Hides detail objects once, in Awake, cumulatively by quality. HIGH hides the high list, MEDIUM
/// also hides the medium list, LOW also hides the low list, and VERY_LOW hides all four lists and
/// swaps shaders. Any other quality hides nothing.
/// </summary>
public class MapOptimization : MonoBehaviour {
	
	public List<GameObject> highProfileObjects;
	public List<GameObject> mediumProfileObjects;
	public List<GameObject> lowProfileObjects;
	public List<GameObject> lowestProfileObjects;

	void Awake(){
		if (AppConfig.Instance != null) {
			if (AppConfig.Instance.Quality == QualityLevel.HIGH){
				foreach(GameObject go in highProfileObjects) {
					go.SetActive(false);
				}
			}
			
			if (AppConfig.Instance.Quality == QualityLevel.MEDIUM){
				foreach(GameObject go in highProfileObjects) {
					go.SetActive(false);
				}
				foreach(GameObject go in mediumProfileObjects) {
					go.SetActive(false);
				}
			}
			
			if (AppConfig.Instance.Quality == QualityLevel.LOW){
				foreach(GameObject go in highProfileObjects) {
					go.SetActive(false);
				}
				foreach(GameObject go in mediumProfileObjects) {
					go.SetActive(false);
				}
				foreach(GameObject go in lowProfileObjects) {
					go.SetActive(false);
				}
			}
			
			if (AppConfig.Instance.Quality == QualityLevel.VERY_LOW){
				foreach(GameObject go in highProfileObjects) {
					go.SetActive(false);
				}
				foreach(GameObject go in mediumProfileObjects) {
					go.SetActive(false);
				}
				foreach(GameObject go in lowProfileObjects) {
					go.SetActive(false);
				}
				foreach(GameObject go in lowestProfileObjects) {
					go.SetActive(false);
				}
				// ModelsParent must exist in the scene; otherwise GameObject.Find returns null and
				// ChangeShaders throws.
				ChangeShaders(GameObject.Find("ModelsParent"));
			}
		} else {
			Debug.LogError("MapOptimization AppConfig.Instance is null");
		}
	}
	
	/// <summary>
	/// Shaders not named below are left unchanged. Shader.Find returns null when the target shader
	/// is not included in the build.
	/// </summary>
	public void ChangeShaders(GameObject meshParent) {
		Renderer[] models = meshParent.GetComponentsInChildren<Renderer>();
		
		for (int i = 0; i < models.Length; ++i) {
			switch (models[i].material.shader.name) {
			case "ObleTia/Lightmapped/SingleTextureCurved":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTexture");
				break;
			case "ObleTia/Lightmapped/SingleTextureTransparentCurved":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparent");
				break;
			case "ObleTia/Lightmapped/SingleTextureTransparentFalloffCurved":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparentFalloff");
				break;
			case "FX/CurvedWater":
				models[i].sharedMaterial.shader = Shader.Find("FX/Water");
				break;
			case "ObleTia/Lightmapped/SnowCurved":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTexture");
				break;
			case "ObleTia/Lightmapped/SnowCurvedFalloff":
				models[i].sharedMaterial.shader = Shader.Find("ObleTia/Lightmapped/SingleTextureTransparentFalloff");
				break;
			case "ObleTia/Unlit/TextureColoredCurved":
				models[i].sharedMaterial.shader = Shader.Find("Unlit/Texture");
				break;
			}
		}
	}
}
