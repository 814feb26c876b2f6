/*
 * Builds one Text string from several localization keys: each key's translation is appended in
 * order, with the delimiter placed only between entries. The work runs once unless
 * forceTranslation is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiKeysLocalize : Localize
{
    public string[] keys;

    public string delimiter;

    public override void Translate(bool forceTranslation = false)
    {
        if (!mTranslated || forceTranslation)
        {
            // The flag is set before the key check, so with an empty keys array the text is left
            // untouched and later calls also skip.
            mTranslated = true;

            if (keys.Length > 0)
            {
                if (myText == null)
                {
                    myText = GetComponent<Text>();
                }

                if (myText != null)
                {
                    var totalTranslation = string.Empty;

                    for(int i = 0; i < keys.Length; i++)
                    {
                        totalTranslation += GetTranslation(keys[i]);

                        // With keys [a, b, c], this gives translation(a) + delimiter +
                        // translation(b) + delimiter + translation(c), with no trailing delimiter.
                        if(i < keys.Length - 1)
                        {
                            totalTranslation += delimiter;
                        }
                    }

                    myText.text = totalTranslation;
                }
            }
        }
    }
}
