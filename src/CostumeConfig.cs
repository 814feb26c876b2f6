using UnityEngine;

/// <summary>
/// A costume read from its bundle's config: either a whole prefab, or materials for a renderer
/// plus extra objects to attach under given parents.
/// </summary>
public class CostumeConfig
{
	public string costume;
	public string prefabName;
	public GameObject prefab;
	public Renderer targetRenderer;
	public Material[] materials;
	public NewInstantiatedObjects[] extraElements;

	public class NewInstantiatedObjects
	{
		public Transform targetParent;
		public GameObject newObjectPrefab;
	}
}
