/*
 * Holds sets of weighted tile materials keyed by a try count and picks one set for the current
 * GameController.Tries value, caching it on first lookup.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class TileMaterialConfig {
    public int tries;
    public List<TileMaterialConfigElement> elements;
    public TileMaterialConfig(int _tries, List<TileMaterialConfigElement> _elements) {
        this.tries = _tries;
        this.elements = _elements;
    }
}
[System.Serializable]
public class TileMaterialConfigElement {
    public TileMaterial material;
    public int probability;
    public TileMaterialConfigElement(TileMaterial _material, int _probability) {
        this.material = _material;
        this.probability = _probability;
    }
}
public class DynamicTileMaterial : MonoBehaviour {

    public TileForm tileForm;
	[HideInInspector]
	public List< TileMaterialConfig > configs;

	/// <summary>
	/// Cached by GetActualConfig and never cleared, so later changes to the try count don't change
	/// the result.
	/// </summary>
	protected TileMaterialConfig selectedConfig;
	public TileMaterialConfig GetActualConfig () {
		if (selectedConfig == null && configs != null && configs.Count > 0) {
			int actualTries = GameController.Tries;
			foreach (TileMaterialConfig tmc in configs) {
				if (tmc.tries == actualTries) {
					selectedConfig = tmc;
					break;
				}
				else if (selectedConfig == null || tmc.tries < actualTries && (selectedConfig.tries > actualTries || tmc.tries >= selectedConfig.tries)) {
					selectedConfig = tmc;
				}
			}
		}
		// Null when configs is null or empty.
		return selectedConfig;
	}

}
