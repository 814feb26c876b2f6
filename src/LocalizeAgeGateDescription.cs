using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reapplied every time the object is enabled, to a Text, a TextMeshProUGUI, or both.
/// </summary>
public class LocalizeAgeGateDescription : MonoBehaviour {
    public string key;

    protected bool mTranslated = false;
    protected Text myText;
    protected TMPro.TextMeshProUGUI myTextMeshPro;

    private void OnEnable()
    {
        if (!string.IsNullOrEmpty(key))
        {
            string str = Singleton<Localization>.Instance.Get(key);

            // Each ideographic full stop becomes a space, so "A。B。" turns into "A B " with a
            // trailing space.
            if (str.Contains("。"))
            {
                string[] separators = { "。" };
                string[] words = str.Split(separators, System.StringSplitOptions.None);
                if (words.Length > 0)
                {
                    str = words[0];
                    for (int i = 1; i < words.Length; i++)
                    {
                        str = str + " " + words[i];
                    }
                }
            }

            if(myText == null) {
            myText = GetComponent<Text>();
            }
            if(myTextMeshPro == null) {
            myTextMeshPro = GetComponent<TMPro.TextMeshProUGUI>();
            }
            if (myText != null) myText.text = str;
            if (myTextMeshPro != null) myTextMeshPro.text = str;
        }
    }
}
