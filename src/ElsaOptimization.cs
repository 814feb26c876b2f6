/*
 * On low quality settings, swaps several of this object's renderer materials for low-quality
 * versions loaded from Resources when the object wakes. At any other quality level nothing
 * changes.
 */
using UnityEngine;

public class ElsaOptimization : MonoBehaviour {
    private Renderer _renderer;

	// Use this for initialization
	private void Awake () {
        if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
        {
            _renderer = GetComponent<Renderer>();
            if (_renderer != null)
            {
                // The array is a copy, so it must be assigned back to the renderer. The array
                // needs at least five slots, and slot 3 keeps its original material.
                Material[] materialsArr = _renderer.materials;

                materialsArr[0] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_dress_Low");
                materialsArr[1] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_hair_Low");
                materialsArr[2] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_body_Low");
                materialsArr[4] = Resources.Load<Material>("OnDemand/Material/character_Elsa_mat_dress_Shiny_Low");

                _renderer.materials = materialsArr;
            }
        }
    }
}
