// Stand-in for the iOS language native plugin: the device language from CultureInfo.CurrentUICulture.
using System;
using System.Globalization;
using UnityEngine;

namespace ElmeNex.Platform.iOS.LanguagePlugin
{
	public static class LanguagePlugin
	{
		public static SystemLanguage Language
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				if (culture.TwoLetterISOLanguageName == "zh")
				{
					return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
				}
				while (!culture.Parent.Equals(CultureInfo.InvariantCulture))
				{
					culture = culture.Parent;
				}
				// The neutral culture's English name ("French", "Norwegian Bokmål") names the language.
				return Enum.TryParse(culture.EnglishName.Split(' ')[0], out SystemLanguage language) ? language : SystemLanguage.Unknown;
			}
		}
	}
}
