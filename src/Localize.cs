using UnityEngine;
using UnityEngine.UI;
using TMPro;

//! All classes that needs to Localize its data to the selected language must inherit from localize
public class Localize : MonoBehaviour 
{
  public string key;
  
  protected bool mTranslated = false;
  protected Text myText;
  protected TextMeshProUGUI myTextMeshPro;
  protected TextMesh myTextMesh;

  void OnEnable() { Translate(); }

  // Use this for Initialization 
  public virtual void Translate(bool forceTranslation = false)
  {
    // Translates once per object unless forced, so re-enabling keeps the first text.
    if (!mTranslated || forceTranslation)
    {
      mTranslated = true;

      if (!string.IsNullOrEmpty(key))
      {
        myText = GetComponent<Text>();
        // The component fields are not cleared, so one found on an earlier call still wins the
        // lookup below.
        if (myText == null)
          myTextMeshPro = GetComponent<TextMeshProUGUI>();

        if (myTextMeshPro == null)
          myTextMesh = GetComponent<TextMesh>();
                
        if(myText != null)
          myText.text = GetTranslation(key);
        else if(myTextMeshPro != null)
          myTextMeshPro.text = GetTranslation(key);
        else if(myTextMesh != null)
          myTextMesh.text = GetTranslation(key);
      }
    }
  }

  //! Using this method we can set the key manually after the object has been initialized, this is used for example in the Level panel buttons
  public void TranslateKey(string manualKey)
  {
    if (!string.IsNullOrEmpty(manualKey))
    {
      myText = GetComponent<Text>();
      if (myText == null)
        myTextMeshPro = GetComponent<TextMeshProUGUI>();

      if (myTextMeshPro == null)
        myTextMesh = GetComponent<TextMesh>();

      if (myText != null)
        myText.text = GetTranslation(manualKey);
      else if (myTextMeshPro != null)
        myTextMeshPro.text = GetTranslation(manualKey);
      else if (myTextMesh != null)
        myTextMesh.text = GetTranslation(manualKey);
    }
  }

  /// <summary>
  /// Keys are lowercased first, so "Play" and "play" give the same entry.
  /// </summary>
  public virtual string GetTranslation(string key)
  {
    return Singleton<Localization>.Instance.Get(key.ToLowerInvariant());
  }
}
