using System;
using UnityEngine;

/// <summary>
/// The age check asked once and remembered in PlayerPrefs as the birth year. Social, video, gift
/// and some purchase features are offered only when it was passed. Where the scene holds no age
/// question (gatePanel unset) there is nothing to ask: the check counts as done, and not passed
/// until an age is given.
/// </summary>
public class AgeGate : Singleton<AgeGate>
{
	public const string BIRTH_YEAR_PREFS_KEY = "AgeGateBirthYear";

	public int minimumAge = 13;
	public GameObject gatePanel;

	public bool AgeChecked
	{
		get { return PlayerPrefs.HasKey(BIRTH_YEAR_PREFS_KEY) || gatePanel == null; }
	}

	void Start()
	{
		if (gatePanel != null)
			gatePanel.SetActive(!PlayerPrefs.HasKey(BIRTH_YEAR_PREFS_KEY));
	}

	/// <summary>
	/// The answer of the age question (called by its button).
	/// </summary>
	public void SetBirthYear(int birthYear)
	{
		PlayerPrefs.SetInt(BIRTH_YEAR_PREFS_KEY, birthYear);
		PlayerPrefs.Save();
		if (gatePanel != null)
			gatePanel.SetActive(false);
	}

	/// <summary>
	/// Counted in years since the birth year, so a player becomes old enough in the year of the
	/// birthday that makes them so.
	/// </summary>
	public bool AgeGatePassed()
	{
		return PlayerPrefs.HasKey(BIRTH_YEAR_PREFS_KEY) && DateTime.Now.Year - PlayerPrefs.GetInt(BIRTH_YEAR_PREFS_KEY) >= minimumAge;
	}
}
