/*
 * Animates a localized loading label by appending zero to three dots in a repeating cycle, and can
 * reposition and resize that label. Awake reads the localized text and the current language.
 * RepositionText reloads them if the language has changed, then shifts the label horizontally by
 * the text's length, using separate offsets for the big and normal layouts.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingDots : MonoBehaviour {

    public float speed = 2;

    public Text loadingText;
    int _tick;
    string text = null;
    string lastLanguage;
    float baseShortCount;
    float baseLongCount;
    bool boundsSaved;

    /// <summary>
    /// Text-length bounds that RepositionText maps onto the matching pair of offsets.
    /// </summary>
    public float longCount;
    public float longOffset;
    public float longOffsetBig;
    public float shortCount;
    public float shortOffset;
    public float shortOffsetBig;

    public string[] bigCharacterLanguages;

    void Awake()
    {
        text = Singleton<Localization>.Instance.Get("loading");
        lastLanguage = Singleton<Localization>.Instance.language;
        if (!boundsSaved)
        {
            baseShortCount = shortCount;
            baseLongCount = longCount;
            boundsSaved = true;
        }
        shortCount = baseShortCount;
        longCount = baseLongCount;
        foreach (string language in bigCharacterLanguages)
        {
            if (lastLanguage == language)
            {
                // For the listed languages both length bounds are scaled by 0.62, so shorter
                // strings reach the same offsets.
                shortCount *= 0.62f;
                longCount *= 0.62f;
                break;
            }
        }
    }

    public void RepositionText(bool bigText)
    {
        // Rereads the localized text when the language has changed or no text is loaded; if it is
        // still missing, the label is left as it is.
        if (Singleton<Localization>.Instance.language != lastLanguage || text == null) Awake();
        if (text == null) return;
        if (bigText)
        {
            loadingText.rectTransform.offsetMax = new Vector2(loadingText.rectTransform.offsetMax.x, 211.51f);
            loadingText.rectTransform.offsetMin = new Vector2(loadingText.rectTransform.offsetMin.x, 211.51f);
            loadingText.resizeTextForBestFit = false;
            loadingText.fontSize = 80;
        }
        else
        {
            loadingText.rectTransform.offsetMax = new Vector2(loadingText.rectTransform.offsetMax.x, 0f);
            loadingText.rectTransform.offsetMin = new Vector2(loadingText.rectTransform.offsetMin.x, 0f);
            loadingText.resizeTextForBestFit = true;
            loadingText.fontSize = 44;
        }
        float shortOffset = bigText ? shortOffsetBig : this.shortOffset;
        float longOffset = bigText ? longOffsetBig : this.longOffset;
        // Passes the text length, the length bounds and the chosen pair of offsets to
        // MathUtils.Remap to get the horizontal position.
        float x = MathUtils.Remap(text.Length, shortCount, longCount, shortOffset, longOffset);
        loadingText.rectTransform.anchoredPosition = new Vector2(x, loadingText.rectTransform.anchoredPosition.y);
    }

    // Update is called once per frame
    int _t;
    string dots;
    void Update () {
        // floor(Time.time * speed) modulo 4 picks the dot count. With speed 2 it steps every half
        // second and repeats every two seconds, and the text is written only when the step
        // changes.
        _t = Mathf.FloorToInt(Time.time * speed);
        if ((_t % 4) != _tick)
        {
            _tick = _t % 4;
            switch (_tick)
            {
                case 1: dots = "."; break;
                case 2: dots = ".."; break;
                case 3: dots = "..."; break;
                default: dots = string.Empty; break;
            }

            loadingText.text = text + dots;
        }
    }
}
