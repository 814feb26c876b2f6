using UnityEngine;

/// <summary>
/// On LOW quality, swaps to an unlit shader and carries the _Diffuse texture over as _MainTex.
/// </summary>
public class CannonStar : MonoBehaviour {
	void Awake()
	{
		if(Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
		{
			Material starMaterial = GetComponent<Renderer>().material;
			Texture tex = starMaterial.GetTexture("_Diffuse");
			starMaterial.shader = Shader.Find("Unlit/Transparent");
			starMaterial.SetTexture("_MainTex", tex);
		}
	}
}
