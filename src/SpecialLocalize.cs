/// <summary>
/// Extends Localize by post-processing the translation of the lower-cased key. An optional prefix
/// and suffix are attached, the result is optionally upper-cased, and it is finally optionally
/// wrapped in a rich-text color tag.
/// </summary>
public class SpecialLocalize : Localize {
    public bool platformDependant;
    public string keyCursor;
    public bool addPrefix;
    public string prefix;
    public bool addSufix;
    public string sufix;
    public bool capitalize;
    public string colorrgbaInHex;
    public bool changeColor;

    public override string GetTranslation(string key) {
        string text = string.Empty;

        if(!platformDependant) {
            text = Localization.Instance.Get(key.ToLowerInvariant());
        } else {
            text = Localization.Instance.Get(key.ToLowerInvariant());
        }

        if(addPrefix && prefix != null && !prefix.Equals(string.Empty)) {
            text = prefix + text;
        }

        if(addSufix && sufix != null && !sufix.Equals(string.Empty)) {
            text = text + sufix;
        }

        // Runs after the prefix and suffix are attached, so they are upper-cased too.
        if(capitalize) {
            text = text.ToUpperInvariant();
        }

        // The tag is added last so it is not upper-cased; colorrgbaInHex is inserted as given,
        // e.g. "ff0000ff" yields <color=#ff0000ff>text</color>, and rich text is enabled on myText
        // so the tag renders.
        if(changeColor) {
            if(myText != null) {
                myText.supportRichText = true;
            }

            text = "<color=#" + colorrgbaInHex + ">" + text + "</color>";
        }

        return text;
    }
}
