using UnityEngine;

public class BranchLevelButton : LevelButton {
	public MeshRenderer glassRenderer;
	public MeshRenderer baseRenderer;

	public Material glassMaterial;
	public Material glassFrostMaterial;
	public Material baseMaterial;
	public Material baseFrostMaterial;

	public GameObject unlockedElements;
	public GameObject lockedElements;

	public override void Init()
	{
		base.Init();

		// Disabled buttons hide both the locked and unlocked decorations.
		if (!IsEnabled)
		{
			unlockedElements.SetActive(false);
			lockedElements.SetActive(false);
			return;
		}

		// Branch 0 is the main path and keeps its default look.
		if (branch != 0)
		{
			if (!MapController.CanPlayBranch(branch))
			{
				unlockedElements.SetActive(false);
				lockedElements.SetActive(true);
				glassRenderer.material = glassFrostMaterial;
				baseRenderer.material = baseFrostMaterial;
			}
			else
			{
				unlockedElements.SetActive(true);
				lockedElements.SetActive(false);
				// Comparing sharedMaterial first avoids Unity creating a new material instance on
				// every Init.
				if (glassRenderer.sharedMaterial != glassMaterial)
					glassRenderer.material = glassMaterial;
				if (baseRenderer.sharedMaterial != baseMaterial)
					baseRenderer.material = baseMaterial;
			}
		}
	}
}
