using UnityEngine;
using ElmeNex.Platform.iOS.LanguagePlugin;

public class LocalizedCoverLogo : MonoBehaviour {

    public string logoEnName;
    public string logoFrName;
    public string logoItName;
    public string logoChSName;
    public string logoChTName;
    public string logoJaName;
    public string logoKoName;
    public string logoRuName;
    public string logoGeName;

    private void Awake()
    {
        Config();
    }

    /// <summary>
    /// Plain Chinese uses the traditional logo, and any language not listed gets the English one.
    /// </summary>
    private void Config()
    {
        GameObject logoImageGO = null;
        string logoString = string.Empty;

        switch (LanguagePlugin.Language)
        {
            case SystemLanguage.French: logoString = logoFrName; break;
            case SystemLanguage.Italian: logoString = logoItName; break;
            case SystemLanguage.ChineseSimplified: logoString = logoChSName; break;
            case SystemLanguage.ChineseTraditional: logoString = logoChTName; break;
            case SystemLanguage.Chinese: logoString = logoChTName; break;
            case SystemLanguage.Japanese: logoString = logoJaName; break;
            case SystemLanguage.Korean: logoString = logoKoName; break;
            case SystemLanguage.Russian: logoString = logoRuName; break;
            case SystemLanguage.German: logoString = logoGeName; break;
            default:
                logoString = logoEnName;
            break;
        }

        // A prefab with that name must exist under Resources/OnDemand/Cover. Otherwise Load
        // returns null and Instantiate throws.
        logoImageGO = Instantiate(Resources.Load($"OnDemand/Cover/{logoString}") as GameObject);
        logoImageGO.transform.SetParent(transform);
        logoImageGO.transform.localPosition = Vector3.zero;
        logoImageGO.transform.localScale = Vector3.one;
        logoImageGO.transform.localRotation = Quaternion.identity;

        RectTransform logoTransform = logoImageGO.GetComponent<RectTransform>();
        // Zero offsets make the logo fill the parent's rect between its anchors.
        logoTransform.offsetMax = Vector2.zero;
        logoTransform.offsetMin = Vector2.zero;
    }
}
