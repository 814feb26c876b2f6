using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Costume choices. AppConfig.Costumes lists each character's costumes, its default (built-in,
/// nothing to download) first. A costume is owned when it is a default or the user's pref of that
/// name is set, as for the "elsa_spring" reward. The selection, one costume per character, is kept
/// in PlayerPrefs "SelectedCostumes" beside "LastSelectedCostume"; a selected costume no longer
/// owned falls back to the default.
/// </summary>
public static class CostumesManager
{
	const string SELECTED_COSTUMES = "SelectedCostumes";

	public static bool IsADefaultCostume(string costume)
	{
		if (string.IsNullOrEmpty(costume))
			return true;
		foreach (List<string> costumes in Singleton<AppConfig>.Instance.Costumes.Values)
		{
			if (costumes.Count > 0 && costumes[0] == costume)
				return true;
		}
		return false;
	}

	private static bool IsOwned(string costume)
	{
		return IsADefaultCostume(costume) || Singleton<SaveManager>.Instance.User.GetIntUserPref(costume, 0) != 0;
	}

	/// <summary>
	/// Every owned costume, defaults included, character by character.
	/// </summary>
	public static List<string> GetCostumesToDownload()
	{
		List<string> owned = new List<string>();
		foreach (List<string> costumes in Singleton<AppConfig>.Instance.Costumes.Values)
			owned.AddRange(costumes.FindAll(IsOwned));
		return owned;
	}

	/// <summary>
	/// The saved selection, keeping only costumes that are still offered and owned.
	/// </summary>
	public static List<string> GetSelectedCostumes()
	{
		List<string> selected = new List<string>();
		foreach (string costume in PlayerPrefs.GetString(SELECTED_COSTUMES, string.Empty).Split(','))
		{
			if (costume.Length > 0 && CharacterOf(costume) != null && IsOwned(costume))
				selected.Add(costume);
		}
		return selected;
	}

	/// <summary>
	/// The character's selected costume, else its default, else "" for a character without
	/// costumes.
	/// </summary>
	public static string GetSelectedCostumeByCharacter(Character character)
	{
		List<string> costumes;
		if (!Singleton<AppConfig>.Instance.Costumes.TryGetValue(character, out costumes) || costumes.Count == 0)
			return string.Empty;

		foreach (string costume in GetSelectedCostumes())
		{
			if (costumes.Contains(costume))
				return costume;
		}
		return costumes[0];
	}

	/// <summary>
	/// Makes costume its character's selection, in selectedCostumes and in the saved selection.
	/// </summary>
	public static void SelectCostume(ref List<string> selectedCostumes, string costume)
	{
		List<string> costumes = CharacterOf(costume);
		if (costumes == null)
			return;

		selectedCostumes.RemoveAll(costumes.Contains);
		selectedCostumes.Add(costume);
		PlayerPrefs.SetString(SELECTED_COSTUMES, string.Join(",", selectedCostumes.ToArray()));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// The costume list of the character this costume belongs to, null when no character offers it.
	/// </summary>
	private static List<string> CharacterOf(string costume)
	{
		foreach (List<string> costumes in Singleton<AppConfig>.Instance.Costumes.Values)
		{
			if (costumes.Contains(costume))
				return costumes;
		}
		return null;
	}
}
