/*
 * Evaluates a textual rule against the player's saved state and returns whether it holds.
 * CheckCondition rewrites the string in stages. It turns the operators into words and replaces
 * each "{name op number}" clause with the text True or False, using a live value for the
 * comparison. It resolves event and costume placeholders the same way, then hands the result to
 * BooleanLogicParser to tokenize and parse. Each substitution pass works on the whole string
 * before the next key is searched, and any exception during the process yields false.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class BusinessRules : Singleton<BusinessRules>
{ 
	
	/* ----------------------------------------------------PUBLIC METHODS---------------------------------------------------------------- */
	
	public bool CheckCondition(string condition, Dictionary<string, int> intParams=null)
	{
		// A null condition, a clause with no closing "}" or a non-numeric right side all throw
		// inside this block, and the catch turns every such failure into false instead of passing
		// it up.
		try
		{ 
		//REMOVE SPACES
		condition = condition.Trim();
		//REPLACE OPERATORS
		condition = Regex.Replace(condition, "\\|\\|", "or");
		// The pipes are escaped in the first pattern because | means alternation in a regex; the
		// word forms are what the tokenizer finally receives.
		condition = Regex.Replace(condition, "&&", "and");
		
		//INTEGER CONDITIONS
		//------------------------
		
		//{lifetime}
		int firstLaunchTimeInMinutes = PlayerPrefs.GetInt("lifetime", 0);
		// The stored value is subtracted from AppConfig's seconds count and the difference is
		// divided by 60 with integer division: 7200 minus 600 gives 6600, so totalMinutes is 110.
		int totalMinutes = (Singleton<AppConfig>.Instance.TotalSecondsFromBaseDate - firstLaunchTimeInMinutes) / 60;
		condition = ReplaceIntConditions(condition, "lifetime", totalMinutes);
		
		//{boots}
		int boots = PlayerPrefs.GetInt("boots", 1);
		// With no saved count, boots is taken as 1, not 0.
		condition = ReplaceIntConditions(condition, "boots", boots);

		//{currentLevel}
		int currentLevel = Singleton<SaveManager>.Instance.User.MaxLevel;
		condition = ReplaceIntConditions(condition, "currentLevel", currentLevel);
		
		//{payer}
		condition = Regex.Replace(condition, "{payer}", Singleton<SaveManager>.Instance.User.IsPayer.ToString());
		
		//{spentCoins}
		condition = ReplaceIntConditions(condition, "spentCoins", Singleton<SaveManager>.Instance.User.SpentCoins);
		
		//{coinsBought}
		condition = ReplaceIntConditions(condition, "coinsBought", Singleton<SaveManager>.Instance.User.CoinsBought);
		
		//{coinsLTV}
		condition = ReplaceFloatConditions(condition, "coinsLTV", Singleton<SaveManager>.Instance.User.CoinsLTV);

		// Caller keys are replaced after the built-in ones, so a caller key with a built-in name
		// finds no clause left to replace.
		if (intParams != null)
		{
			foreach (string key in intParams.Keys)
			{
				int element = intParams[key];
				condition = ReplaceIntConditions(condition, key, element);
			}
		}

		//TODA LA LÓGICA DE EVENTOS
		condition = CheckCompletedEvents(condition);
		// Event placeholders are resolved after every numeric clause, and costumes after events.
		condition = CheckPlayedEvents(condition);

		//ROBES
		condition = CheckDresses(condition);

		// Only now is the string tokenized; an unresolved placeholder, such as a costume the
		// player has no pref for, reaches the tokenizer unchanged.
		IEnumerable<BooleanLogicParser.Token> listaTokens = new BooleanLogicParser.Tokenizer(condition).Tokenize();
		BooleanLogicParser.Parser parser = new BooleanLogicParser.Parser(listaTokens);
		return parser.Parse();
		}
		catch(Exception e)
		{
			return false;
		}
	}
	
	/* ----------------------------------------------------PRIVATE METHODS---------------------------------------------------------------- */

	private string ReplaceIntConditions(string condition, string key, int value)
	{
		//Busca la condición en el string, compara la condición con el parámetro y
		//reemplaza la condición con true o false en el string.
		
		key = "{" + key;
		// The key is matched as a prefix, so "{boots" also matches "{bootsX...}". Each pass
		// searches again from the start, and the loop ends because a replaced clause no longer
		// contains the key.
		int pos = condition.IndexOf(key);
		int end = 0;
		string subCondition = string.Empty;
		while (pos != -1)
		{
			end = condition.IndexOf("}", pos);
			subCondition = condition.Substring(pos, end - pos + 1);
			// string.Replace swaps every identical copy of the clause at once. For "{boots>=3} and
			// {boots<10}" with value 5, the loop runs twice and gives "True and True".
			condition = condition.Replace(subCondition, CompareIntElement(subCondition, value).ToString());
			pos = condition.IndexOf(key);
		}
		
		return condition;
	}
	
	/// <summary>
	/// Two-character operators are tested before "&gt;" and "&lt;" so that "&gt;=" is not read as
	/// "&gt;". The number runs from after the operator to just before the closing brace: in
	/// "{boots&gt;=3}" the operator is at 6, so Substring(8, 1) gives "3". If no operator is found,
	/// the result is false.
	/// </summary>
	private bool CompareIntElement(string subCondition, int element)
	{
		int pos = 0;
		int count = 0;
		bool compare = false;
		
		if ((pos = subCondition.IndexOf("==")) != -1)
		{
			count = int.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element == count);
		}
		else if ((pos = subCondition.IndexOf("!=")) != -1)
		{
			count = int.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element != count);
		}
		else if ((pos = subCondition.IndexOf(">=")) != -1)
		{
			count = int.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element >= count);
		}
		else if ((pos = subCondition.IndexOf("<=")) != -1)
		{
			count = int.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element <= count);
		}
		else if ((pos = subCondition.IndexOf(">")) != -1)
		{
			count = int.Parse(subCondition.Substring(pos + 1, subCondition.Length - pos - 2));
			compare = (element > count);
		}
		else if ((pos = subCondition.IndexOf("<")) != -1)
		{
            count = int.Parse(subCondition.Substring(pos + 1, subCondition.Length - pos - 2));
			compare = (element < count);
		}
		
		return compare;
	}
	
	/// <summary>
	/// Same search-and-replace loop as the integer version, but clauses are compared against a
	/// float value.
	/// </summary>
	private string ReplaceFloatConditions(string condition, string key, float value)
	{
		//Busca la condición en el string, compara la condición con el parámetro y
		//reemplaza la condición con true o false en el string.
		
		key = "{" + key;
		int pos = condition.IndexOf(key);
		int end = 0;
		string subCondition = string.Empty;
		while (pos != -1)
		{
			end = condition.IndexOf("}", pos);
			subCondition = condition.Substring(pos, end - pos + 1);
			condition = condition.Replace(subCondition, CompareFloatElement(subCondition, value).ToString());
			pos = condition.IndexOf(key);
		}
		
		return condition;
	}
	
	/// <summary>
	/// float.Parse follows the current culture's decimal separator, and "==" is an exact float
	/// comparison.
	/// </summary>
	private bool CompareFloatElement(string subCondition, float element)
	{
		int pos = 0;
		float count = 0;
		bool compare = false;
		
		if ((pos = subCondition.IndexOf("==")) != -1)
		{
			count = float.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element == count);
		}
		else if ((pos = subCondition.IndexOf("!=")) != -1)
		{
			count = float.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element != count);
		}
		else if ((pos = subCondition.IndexOf(">=")) != -1)
		{
			count = float.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element >= count);
		}
		else if ((pos = subCondition.IndexOf("<=")) != -1)
		{
			count = float.Parse(subCondition.Substring(pos + 2, subCondition.Length - pos - 3));
			compare = (element <= count);
		}
		else if ((pos = subCondition.IndexOf(">")) != -1)
		{
			count = float.Parse(subCondition.Substring(pos + 1, subCondition.Length - pos - 2));
			compare = (element > count);
		}
		else if ((pos = subCondition.IndexOf("<")) != -1)
		{
            count = float.Parse(subCondition.Substring(pos + 1, subCondition.Length - pos - 2));
			compare = (element < count);
		}
		
		return compare;
	}
	
	private string CheckCompletedEvents (string condition)
	{
		return CheckEventCondition(condition, true);
	}
	
	private string CheckPlayedEvents (string condition)
	{
		return CheckEventCondition(condition, false);
	}
	
	/// <summary>
	/// The id is the text between the prefix and the next "}": "{CompletedEvent_xmas}" gives
	/// "xmas", which is looked up on the saved user and replaced with True or False everywhere it
	/// appears.
	/// </summary>
	private string CheckEventCondition (string condition, bool completed)
	{	
		string key = (completed)? "{CompletedEvent_" : "{PlayedEvent_";
		int pos = condition.IndexOf(key);
		while (pos != -1)
		{
			int end = condition.IndexOf("}", pos);
			string subCondition = condition.Substring(pos + key.Length, end - pos - key.Length);
			// The id is escaped before it goes into the regex pattern, so it is always matched
			// literally.
			condition = Regex.Replace(condition, Regex.Escape(key + subCondition + "}"), (completed)? Singleton<SaveManager>.Instance.User.HasCompletedEvent(subCondition).ToString() : Singleton<SaveManager>.Instance.User.HasPlayedEvent(subCondition).ToString());
			pos = condition.IndexOf(key);
		}

		return condition;
	}

	/// <summary>
	/// For each costume name of each character, when the condition contains that name and its user
	/// pref is nonzero, "{name}" becomes "true"; names with a zero or missing pref are left in
	/// place.
	/// </summary>
	private string CheckDresses (string condition)
	{	
		string key;
		//Revisamos todas las robes existentes en todos los personajes
		foreach(KeyValuePair<Character, List<string>> entry in Singleton<AppConfig>.Instance.Costumes)
		{			
			foreach(string costume in entry.Value){
				key = costume;
				if(condition.Contains(key)){
					//Si la robe existe buscamos si nos la hemos comprado o podemos gratis
					if(Singleton<SaveManager>.Instance.User.GetIntUserPref(key, 0) != 0){		
						condition = Regex.Replace(condition, "{" + key + "}", "true");
					}
				}
			}			
		}

		return condition;
	}
}
