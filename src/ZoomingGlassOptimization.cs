using UnityEngine;
using UnityEngine.UI;

public class ZoomingGlassOptimization : MonoBehaviour {
    private RawImage _rawImage;

    void Awake() {
		if(Singleton<AppConfig>.Instance.Quality == QualityLevel.MEDIUM)
		{
		    _rawImage = GetComponent<RawImage>();
		
		    if (_rawImage != null) {
		        // Copying the material gives this image its own copy, so the light shader does not
		        // spread to other images.
		        _rawImage.material = new Material(_rawImage.material);
		        _rawImage.material.shader = Shader.Find("Custom/LensDistortionLight");
		    }	
		}
    }
}
