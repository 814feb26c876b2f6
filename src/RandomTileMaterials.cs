/*
 * Replaces each tile that carries a DynamicTileMaterial with a config. The new prefab is chosen by
 * the tile's shape and by a material drawn at random, weighted by each element's probability. The
 * swap, and the hand-over of tilesToBend, both go through
 * GameElementsPrefabUtility.InstantiateAndSubstitute.
 */
using UnityEngine;

public class RandomTileMaterials : MonoBehaviour {
	public GameObject circleNormalPrefab;
	public GameObject circleIcePrefab;
	public GameObject circleWoodPrefab;
	public GameObject circleStonePrefab;
	public GameObject squareNormalPrefab;
	public GameObject squareIcePrefab;
	public GameObject squareWoodPrefab;
	public GameObject squareStonePrefab;

	public void DoRandomMaterials(TilesToBend tilesToBend){
		DynamicTileMaterial[] tiles = FindObjectsOfType(typeof (DynamicTileMaterial)) as DynamicTileMaterial[];
		TileMaterialConfig config;
		foreach (DynamicTileMaterial tile in tiles) {
			config = tile.GetActualConfig ();
			// si no hay configuracion no perdemos el tiempo
			if (config != null) {
				// One weighted draw per tile, so tiles that share a config can still end up with
				// different materials.
				Substitute (tile.gameObject, tile.tileForm, config.elements.RandomWeighted (element => element.probability).material, tilesToBend);
			}
		}
	}

	private void Substitute(GameObject objectToDestroy, TileForm shape, TileMaterial material, TilesToBend tilesToBend){
		// Any shape other than circle gets the square prefab. A material outside these four cases
		// leaves the tile untouched.
		switch (material) {
		case TileMaterial.Normal:
			GameElementsPrefabUtility.InstantiateAndSubstitute (objectToDestroy, shape == TileForm.circle ? circleNormalPrefab : squareNormalPrefab, tilesToBend, true, false, true);
			break;
		case TileMaterial.Ice:
			GameElementsPrefabUtility.InstantiateAndSubstitute (objectToDestroy, shape == TileForm.circle ? circleIcePrefab : squareIcePrefab, tilesToBend, true, false, true);
			break;
		case TileMaterial.Stone:
			GameElementsPrefabUtility.InstantiateAndSubstitute (objectToDestroy, shape == TileForm.circle ? circleStonePrefab : squareStonePrefab, tilesToBend, true, false, true);
			break;
		case TileMaterial.Wood:
			GameElementsPrefabUtility.InstantiateAndSubstitute (objectToDestroy, shape == TileForm.circle ? circleWoodPrefab : squareWoodPrefab, tilesToBend, true, false, true);
			break;
		default:
			break;
		}
	}
}
