/*
 * Chooses localized cover sprites at Awake by building two Resources paths from a language suffix
 * and loading them into the two Images. With test set, the inspector language replaces the device
 * language and pressing A reruns the setup, so language changes can be previewed live.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex.Platform.iOS.LanguagePlugin;

public class CoverLogos : MonoBehaviour {

	public Image frozenImage;
	public Image titleImage;
	public SystemLanguage systemLanguage;
	public bool test;

	void Awake () {
		Config();		
	}

	void Config(){
		string frozenPath = "OnDemand/Sprites/Cover/Frozen_";
		string titlePath = "OnDemand/Sprites/Cover/Title_";

		SystemLanguage currentLanguage = test?systemLanguage:LanguagePlugin.Language;

		Debug.Log("Config "+currentLanguage);
		
		// Logo and title suffixes can differ, so French yields Frozen_fr with Title_en and Italian
		// yields Frozen_en with Title_it; unlisted languages fall back to en.
		switch(currentLanguage)
		{
		case SystemLanguage.French:
			frozenPath += "fr";
			titlePath += "en";
			break;
		case SystemLanguage.Italian:
			frozenPath += "en";
			titlePath += "it";
			break;
		case SystemLanguage.ChineseSimplified:
			frozenPath += "chs";
			titlePath += "chs";
			break;
		case SystemLanguage.ChineseTraditional:
		// Generic Chinese shares the traditional suffix.
		case SystemLanguage.Chinese:
			frozenPath += "cht";
			titlePath += "cht";
			break;
		case SystemLanguage.Japanese:
			frozenPath += "jp";
			titlePath += "en";
			break;
		case SystemLanguage.Korean:
			frozenPath += "kr";
			titlePath += "kr";
			break;
		case SystemLanguage.Russian:
			frozenPath += "ru";
			titlePath += "ru";
			break;
		case SystemLanguage.German:
			frozenPath += "ge";
			titlePath += "en";
			break;
		default:
			frozenPath += "en";
			titlePath += "en";
			break;
		}

		if(frozenImage != null)
		{
			Debug.Log(frozenPath.ToString());
			// Resources.Load returns null when no sprite exists at the path, leaving the Image
			// without a sprite.
			frozenImage.sprite = Resources.Load<Sprite>(frozenPath);
		}
		else
		{
			Debug.LogError("Castle_Zone_Water, CoverLogos component: frozenImage reference in CoverLogos prefab is null");
		}

		if(titleImage != null)
		{
			Debug.Log(titlePath.ToString());
			titleImage.sprite = Resources.Load<Sprite>(titlePath);
		}
		else
		{
			Debug.LogError("Castle_Zone_Water, CoverLogos component: titleImage reference in CoverLogos prefab is null");
		}
	}

	void Update () {
		if(test && Input.GetKeyDown(KeyCode.A))
		{
			Config();
		}
	}
}
