/*
 * Fills the attached Text with one of two localized strings, chosen by whether any lives remain,
 * and does so only the first time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LivesPopoperTitle : MonoBehaviour
{
  public string keyWithLives;
  public string keyWithoutLives;

  private bool mTranslated = false;
  private Text myText;

  private void OnEnable()
  {
    Translate();
  }

  public virtual void Translate()
  {
    if (!mTranslated)
    {
      // Set before the key and Text checks, so even a first call that finds no key or no Text
      // stops every later call.
      mTranslated = true;
      
      if (!string.IsNullOrEmpty(keyWithLives) && !string.IsNullOrEmpty(keyWithoutLives))
      {
        if (myText == null)
          myText = GetComponent<Text>();

        if (myText != null)
        {
          // Lives of 3 picks keyWithLives, while 0 or below picks keyWithoutLives; both keys are
          // lowercased before the lookup.
          if (Singleton<LivesSystem>.Instance.Lives > 0)
            myText.text = Singleton<Localization>.Instance.Get(keyWithLives.ToLowerInvariant());
          else
            myText.text = Singleton<Localization>.Instance.Get(keyWithoutLives.ToLowerInvariant());
        }
      }
    }
  }
}
