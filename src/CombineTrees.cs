/*
 * Merges every child mesh into one new mesh on this object's MeshFilter when it starts, and hides
 * the source objects. It then moves the bounds down by half their height.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CombineTrees : MonoBehaviour 
{
	void Start () 
    {
        // GetComponentsInChildren includes this object's own MeshFilter. Its mesh is merged too,
        // and the loop deactivates this object, which is why SetActive(true) follows.
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[meshFilters.Length];

        for (int i = 0; i < meshFilters.Length; i++)
        {
            combine[i].mesh = meshFilters[i].sharedMesh;
            // Each mesh's world matrix is baked into its vertices.
            combine[i].transform = meshFilters[i].transform.localToWorldMatrix;
            meshFilters[i].gameObject.SetActive(false);
        }

        MeshFilter meshFilter = GetComponent<MeshFilter>();
        meshFilter.mesh = new Mesh();
        // The two true flags merge everything into one submesh and apply the matrices.
        meshFilter.mesh.CombineMeshes(combine, true, true);
        gameObject.SetActive(true);

        // Example: bounds with centre (0,5,0) and extents (2,5,2) become centre (0,0,0) and size
        // (4,10,4). The box then spans y -5 to 5 instead of 0 to 10.
        Vector3 center = meshFilter.mesh.bounds.center;
        center.y -= meshFilter.mesh.bounds.extents.y;

        meshFilter.mesh.bounds = new Bounds(center, meshFilter.mesh.bounds.extents * 2);
	}
}
