using UnityEngine;

/// <summary>
/// On a streamed map piece: switches off the objects whose minimum quality is above the current
/// one when MapOptimizationDynamic instantiates the piece.
/// </summary>
public class DynamicOptimizationElement : MonoBehaviour
{
	public DeactivateObjectInGame[] deactivateObjects;

	public void Optimize(QualityLevel quality)
	{
		if (deactivateObjects == null)
			return;
		foreach (DeactivateObjectInGame deact in deactivateObjects)
			if (deact.minQuality > quality && deact.obj != null)
				deact.obj.SetActive(false);
	}
}
