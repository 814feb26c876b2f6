/*
 * Parses a translations CSV fetched from the app config into a table from key to translations, and
 * looks up strings in one selected language column. The first Get call, or setting language, loads
 * the CSV if the table is empty. It then picks a column by matching the header row stored under
 * KEY, falling back to English. Reset and debug-build OnDisable empty the table so the next lookup
 * reloads it.
 */
using System.Collections.Generic;
using UnityEngine;
using LanguagePlugin = ElmeNex.Platform.iOS.LanguagePlugin;
using System.Text;

public class Localization : Singleton<Localization>
{
    public string[] knownLanguages = null;
    /// <summary>
    /// Stays false until the language setter runs; Get uses it to choose a language automatically,
    /// and ExistsKey reports false while it is false.
    /// </summary>
    private bool localizationHasBeenSet = false;

    /// <summary>
    /// Maps each key to one translation per entry of knownLanguages, in the same order.
    /// </summary>
    private Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	/// <summary>
	/// Index into each translation array; -1 means no language matched, so Get returns the error
	/// string.
	/// </summary>
	private int mLanguageIndex = -1;
    private string mLanguage;

    private void OnDisable()
    {
        if (Debug.isDebugBuild)
        {
            localizationHasBeenSet = false;
            mLanguageIndex = -1;
            mLanguage = string.Empty;
            mDictionary.Clear();
        }
    }

    /// <summary>
    /// Get or set the current language.
    /// </summary>

    public string language
    {
        get
        {
            return mLanguage;
        }
        set
        {
            if (mLanguage != value)
            {
                // The CSV is parsed only while the table is empty, so later language changes reuse
                // it.
                if (mDictionary.Count == 0)
                {
                    string csv = AppConfig.Instance.LoadTranslations();
                    if (csv != null)
                        LoadCSV(csv);
                }

                bool languageFound = SelectLanguage(value);
                if (!languageFound)
                {
                    Debug.LogError("Algo gordo ha fallado en la selección del lenguaje.");
                }
                // Set even when selection failed, so Get will not retry the device language on
                // later calls.
                localizationHasBeenSet = true;
            }
        }
    }

    /// <summary>
    /// Load the specified CSV file.
    /// </summary>

    private void LoadCSV (string asset)
	{
        byte[] b = Encoding.UTF8.GetBytes(asset);
        ByteReader reader = new ByteReader(b);
        BetterList<string> temp = reader.ReadCSV();

        if (temp.size < 2)
        {
            Debug.LogError("El archivo de traducciones no es válido.");
            return;
        }

        // The first line should contain "Key" followed by languages
        temp[0] = "KEY";
        // Header cells between the key column and the last column become languages; for the header
        // Key,English,Spanish,Notes that gives English and Spanish.
        knownLanguages = new string[temp.size - 2];
        for (int i = 0; i < knownLanguages.Length; ++i)
            knownLanguages[i] = temp[i + 1];

        // Read the entire file into the dictionary
        while (temp != null)
        {
            AddCSV(temp);
            temp = reader.ReadCSV();
        }
	}

	/// <summary>
	/// Add a new entry to the localization dictionary.
	/// </summary>

	private void AddCSV (BetterList<string> csvLine)
	{
		if (csvLine.size < 3)
            return;
        string[] langs = new string[knownLanguages.Length];

        for (int i = 0; i < knownLanguages.Length; i++)
        {
            // Empty or missing cells fall back to the first language column; the row hi,Hi,,x
            // gives Hi for both English and Spanish.
            if (i < csvLine.size - 2)
            {
                if (!string.IsNullOrEmpty(csvLine[i + 1]))
                    langs[i] = csvLine[i + 1].Replace("\"\"", "\"");
                else
                    langs[i] = csvLine[1].Replace("\"\"", "\"");
            }
            else
                langs[i] = csvLine[1].Replace("\"\"", "\"");
        }

		// On a duplicate key the first row is kept.
		if (!(mDictionary.ContainsKey(csvLine[0])))
            mDictionary.Add(csvLine[0], langs);
        else
        {
            Debug.LogWarning("Hay una clave repetida en el CSV, key: " + csvLine[0]);
        }
    }

	/// <summary>
	/// Select the specified language.
	/// </summary>

	private bool SelectLanguage (string language)
	{
		mLanguageIndex = -1;
        
		if (mDictionary.Count == 0) return false;

		// Check the key
		string[] vals;
		if (mDictionary.TryGetValue("KEY", out vals))
		{
			for (int i = 0; i < vals.Length; ++i)
			{
				if (vals[i] == language)
				{
					mLanguageIndex = i;
					mLanguage = language;
					return true;
				}
			}
			// With no exact match, fall back to the English column if the header has one.
			for (int i = 0; i < vals.Length; ++i)
			{
                if (vals[i] == "English")
				{
					mLanguageIndex = i;
					mLanguage = "English";
					return true;
				}
			}
		}
		return false;
	}

    /// <summary>
    /// Get the translation for the specified key.
    /// </summary>

    public string Get(string key)
    {
        if (!localizationHasBeenSet)
        {
            string systemLanguage = string.Empty;
            switch (LanguagePlugin.LanguagePlugin.Language)
            {
                case SystemLanguage.Spanish: systemLanguage = "SPANISHLATINAMERICA"; break;
                case SystemLanguage.French: systemLanguage = "FRENCHPARISIAN"; break;
                case SystemLanguage.Portuguese: systemLanguage = "BrazilianPortuguese"; break;
                case SystemLanguage.ChineseSimplified: systemLanguage = "CHINESEsimple"; break;
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese: systemLanguage = "CHINESEtraditional"; break;
                default: systemLanguage = LanguagePlugin.LanguagePlugin.Language.ToString(); break;
            }
            // An unknown device language selects English.
            language = string.IsNullOrEmpty(systemLanguage) || systemLanguage == SystemLanguage.Unknown.ToString() ? "English" : systemLanguage;
        }

        string[] vals;
        if (mLanguageIndex != -1 && mDictionary.TryGetValue(key, out vals))
        {
            if (mLanguageIndex < vals.Length)
                return vals[mLanguageIndex];
        }

        // A missing key or no selected language yields ERROR followed by the key, not null.
        return "ERROR" + key;
    }

    public bool ExistsKey(string key)
    {
        bool exists = false;
        if (localizationHasBeenSet)
        {
            exists = mDictionary.ContainsKey(key);
        }
        return exists;
    }

    public void ResetLocalization()
    {
        // mLanguageIndex is left as is; because mLanguage is emptied, the next Get runs the
        // setter, which reloads the CSV.
        localizationHasBeenSet = false;
        mLanguage = string.Empty;
        mDictionary.Clear();
    }
}
