/*
 * Spawns the real companion prefab at this placeholder's position. When the selected costume is
 * not a default one, the prefab name comes from that costume's JSON config. The coroutine first
 * loads the config through ABManager, then loads the prefab through ResourcesLoader. It copies
 * this object's position, rotation, parent and local scale onto the clone. The callback, if given,
 * receives the clone only when loading succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using System;


using System.Collections;

public class CompanionDummy : MonoBehaviour 
{
    public Character character;
    [Tooltip("Name of the prefab to load from resources or asset bundles")]
    public string prefab;

    public void Instantiate(Action<GameObject> onInstantiatedCallback = null)
    {
        StartCoroutine(InstantiateCoroutine(onInstantiatedCallback));
    }

    public IEnumerator InstantiateCoroutine(Action<GameObject> onInstantiatedCallback = null)
    {

        TextAsset costumeConfigText = null;

        string selectedCostume = CostumesManager.GetSelectedCostumeByCharacter(character);
        string customPrefab = string.Empty;

        // Default costumes skip the config load and use the inspector prefab.
        if (!CostumesManager.IsADefaultCostume(selectedCostume))
        {
            // The costume name serves as both the bundle name and the asset name; the lambda
            // stores the result so it can be read after the yield.
            yield return ABManager.Instance.LoadAssetAsync<TextAsset>(selectedCostume, selectedCostume,
                (TextAsset config) => { costumeConfigText = config; }
            );
            if (costumeConfigText != null)
            {
                var costumeData = (Dictionary<string, object>)Json.Deserialize(costumeConfigText.text);

                if (costumeData.ContainsKey("prefab"))
                {
                    customPrefab = (string)costumeData["prefab"];
                }
            }
        }

        // Falls back to the inspector prefab when there is no config, no "prefab" key or an empty
        // value.
        if (string.IsNullOrEmpty(customPrefab))
        {
            customPrefab = prefab;
        }

        yield return ResourcesLoader.LoadAsync<GameObject>(customPrefab, _asset => 
        {
            GameObject clone = (GameObject)Instantiate(_asset, transform.position, transform.rotation);
            clone.transform.SetParent(transform.parent);
            clone.transform.localScale = transform.localScale;

            if (onInstantiatedCallback != null)
            {
                onInstantiatedCallback(clone);
            }
        },
        (assetBundle, error) =>
        {
            // AB_WRONG is passed over without a log; any other error is logged. In both cases the
            // callback is never called.
            if (error == ABError.AB_WRONG)
            {
            }
            else
            {
                Debug.LogError("[Companion] Error instantiating asset for " + character.ToString());
            }
        }
        );
    }
}
