/*
 * On start, dresses the scene as winter or summer by the selected level's branch: a branch above
 * zero hides snow and any ground reflection, enables dandelions and sun flare when quality allows,
 * and applies summer tints to the shadow and ice dividers, while branch zero or below only sets
 * the winter shadow tint.
 */
using UnityEngine;

public class BranchUI : MonoBehaviour
{  
    //Summer background
    public GameObject snowParticles;


    //Elsa shadow
    public MeshRenderer elsaShadow;
    public Color winterShadowColor;
    public Color summerShadowColor;

    //Sun flare
    public GameObject sunFlare;
    
    //particles
    public GameObject dandelionParticles;
    
    public HolesShine iceDividerShine;
    
    // Use this for initialization
    void Start()
    {
        if (Level.Instance.SelectedLevel.branch > 0)
        {
            snowParticles.SetActive(false);

            //Dandelion
            if (Singleton<AppConfig>.Instance.Quality == QualityLevel.HIGH)
            {
                // Dandelions appear only at HIGH quality, while the sun flare below appears at any
                // quality except LOW.
                dandelionParticles.SetActive(true);
            }

            // FindWithTag returns null when no active object carries the tag, so the check avoids
            // an exception.
            GameObject reflection = GameObject.FindWithTag("GroundReflection");
            if (reflection != null)
            {
                reflection.SetActive(false);
            }
            //Sun flare
            if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW)
            {
                sunFlare.SetActive(true);
            }

            //Ellsa shodow
            elsaShadow.sharedMaterial.SetColor("_TintColor", summerShadowColor);

            //Ice Dividers
            iceDividerShine.SetSummerShines();
        }
        else
        {
            elsaShadow.sharedMaterial.SetColor("_TintColor", winterShadowColor);     
        }
    }    
}
