/*
 * Blends the sky material along the map. A curve turns camera z into a fade value: its integer
 * part picks a pair of sky textures and horizon colours, and its fraction blends between them.
 * Scroll values follow camera z and time.
 */
using UnityEngine;

public class SkyController : MonoBehaviour
{
	public float ambientCloudSpeed;
	public float overheadSpeed;
	public Texture2D[] skies;
	public Color[] horizons;
	public Material[] materialsChangingLightmaps;
	public AnimationCurve skyFade;
	
	int currentIndex;
	
	Material _skyMat;
	
	// Use this for initialization
	void Start()
	{
		_skyMat = GetComponent<MeshRenderer>().material;
	}
	
	void Update()
	{
		// Figure out how far we are along the curve
		float fade = skyFade.Evaluate(Camera.main.transform.position.z);
		
		// Change up the textures being used
		if((int)fade != currentIndex)
		{
			// For example, fade 2.4 gives index 2, textures skies[2] and skies[3], and _Fade 0.4.
			// Textures change only when the integer part changes, and negative values clamp to
			// index 0.
			currentIndex = Mathf.Max(0, (int)fade);
			
			if(skies.Length > currentIndex && skies[currentIndex] != null)
			{
				_skyMat.SetTexture("_MainTex1", skies[currentIndex]);
			}
			
			if(skies.Length > currentIndex + 1 && skies[currentIndex + 1] != null)
			{
				_skyMat.SetTexture("_MainTex2", skies[currentIndex + 1]);
			}
		}
		
		// change the horizon color too
		if(horizons.Length > currentIndex + 1)
		{
			_skyMat.SetColor("_HorizonColor", Color.Lerp(horizons[currentIndex], horizons[currentIndex + 1], Mathf.Repeat(fade, 1f)));
		}
		
		// Modify material attributes
		_skyMat.SetFloat("_Fade", Mathf.Repeat(fade, 1f));
		_skyMat.SetFloat("_Scroll", -Camera.main.transform.position.z * overheadSpeed);
		_skyMat.SetFloat("_HorizontalScroll", ambientCloudSpeed * Time.time);

        //Update shaders
        foreach(var mat in materialsChangingLightmaps)
        {
            int index = mat.GetInt("_Index");
            // Only the materials whose _Index matches the current index receive the fade, and they
            // get the full, unwrapped value.
            if(index == currentIndex)
            {
                mat.SetFloat("_Fade", fade);
            }
        }
	}
}
