/*
 * Blends the sky as the main camera moves along Z. A curve maps camera depth to a value whose
 * integer part picks a pair of sky textures and horizon colours and whose fractional part fades
 * between them. Scroll offsets follow camera depth and time.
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
    void Start()
    {

        _skyMat = GetComponent<MeshRenderer>().material;

    }

    void Update()
    {
        // Example: a value of 1.25 selects skies[1] and skies[2], sets _Fade to 0.25, and places
        // the horizon a quarter of the way from horizons[1] to horizons[2].
        float skyFadeAmount = skyFade.Evaluate(Camera.main.transform.position.z);

        // Textures are reassigned only when the integer part changes. Negative values clamp the
        // index to 0.
        if ((int)skyFadeAmount != currentIndex)
        {
            currentIndex = Mathf.Max(0, (int)skyFadeAmount);

            if (skies.Length > currentIndex
                && skies[currentIndex] != null)
            {
                _skyMat.SetTexture("_MainTex1", skies[currentIndex]);
            }

            if (skies.Length > currentIndex + 1
                && skies[currentIndex + 1] != null)
            {
                _skyMat.SetTexture("_MainTex2", skies[currentIndex + 1]);
            }
        }

        if (horizons.Length > currentIndex + 1)
        {
            _skyMat.SetColor("_HorizonColor", Color.Lerp(horizons[currentIndex], horizons[currentIndex + 1], Mathf.Repeat(skyFadeAmount, 1)));
        }

        _skyMat.SetFloat("_Fade", Mathf.Repeat(skyFadeAmount, 1));

        _skyMat.SetFloat("_Scroll", -Camera.main.transform.position.z * overheadSpeed);
        _skyMat.SetFloat("_HorizontalScroll", ambientCloudSpeed * Time.time);

        // Materials whose _Index equals the current index receive the full curve value as _Fade,
        // not its fractional part.
        foreach (Material m in materialsChangingLightmaps)
        {
            int materialActiveIndex = m.GetInt("_Index");

            if (materialActiveIndex == currentIndex)
            {
                m.SetFloat("_Fade", skyFadeAmount);

            }
        }
    }
}
