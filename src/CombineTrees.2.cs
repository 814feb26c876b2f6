/*
 * At start, merges every MeshFilter mesh under this object into one new mesh here in world space
 * and hides the source objects.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]

public class CombineTrees : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		CombineInstance[] combine = new CombineInstance[filters.Length];

		for (int i = 0; i < filters.Length; i++)
		{
			combine[i].mesh = filters[i].sharedMesh;
			combine[i].transform = filters[i].transform.localToWorldMatrix;
			filters[i].gameObject.SetActive(false);
		}

		MeshFilter myFilter = GetComponent<MeshFilter>();
		myFilter.mesh = new Mesh();
		myFilter.mesh.CombineMeshes(combine, true, true);
		// GetComponentsInChildren also returns this object's own MeshFilter, so the loop
		// deactivated this object too.
		gameObject.SetActive(true);

		//shift the bounds center down by its vertical extent
		Vector3 newCenter = myFilter.mesh.bounds.center;
		newCenter.y -= myFilter.mesh.bounds.extents.y;
		// Keeps the size but lowers the center: center y 3 with extent y 2 becomes y 1.
		myFilter.mesh.bounds = new Bounds(newCenter, myFilter.mesh.bounds.extents * 2f);
	}
}
