/*
 * Holds the try range and the per-parameter float values of a dynamic-difficulty setup. It is
 * built either empty or from a parsed JSON dictionary, and ToDict turns it back into one using the
 * same key names, so the two round-trip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DynamicDifficultyConfig
{
    public int minTries;
    public int maxTries;

    public Dictionary<DynamicDifficultyParameter, float> config;

    public DynamicDifficultyConfig ()
    {
        minTries = 0;
        maxTries = 0;
        config = new Dictionary<DynamicDifficultyParameter, float>();
    }

    /// <summary>
    /// The minTries and maxTries keys must hold boxed 64-bit integers, because the cast unboxes to
    /// Int64 first. Every other key must be a DynamicDifficultyParameter name, or Enum.Parse
    /// throws. Its value is read through its text form, so a number of any boxed type parses.
    /// </summary>
    public DynamicDifficultyConfig(Dictionary<string, object> fromJson)
    {
        config = new Dictionary<DynamicDifficultyParameter, float>();
        foreach(KeyValuePair<string, object> entry in fromJson)
        {
            if(entry.Key == "minTries")
            {
                minTries = (int)(Int64)entry.Value;
            }
            else if(entry.Key == "maxTries")
            {
                maxTries = (int)(Int64)entry.Value;
            }
            else
            {
                config[(DynamicDifficultyParameter)(int)Enum.Parse(typeof(DynamicDifficultyParameter), entry.Key)] = float.Parse(entry.Value.ToString());
            }
        }
    }

    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("minTries", minTries);
        dict.Add("maxTries", maxTries);
        foreach(KeyValuePair<DynamicDifficultyParameter, float> entry in config)
        {
            dict.Add(entry.Key.ToString(), entry.Value);
        }
        return dict;
    }

    public override bool Equals(object obj)
    {
        // Two configs are equal when both try bounds match and ConfigUtils.CompareSimpleDict
        // accepts their parameter dictionaries.
        return (obj is DynamicDifficultyConfig && ((DynamicDifficultyConfig)obj).minTries == minTries
            && ((DynamicDifficultyConfig)obj).maxTries == maxTries
            && ConfigUtils.CompareSimpleDict<DynamicDifficultyParameter, float>(((DynamicDifficultyConfig)obj).config, config));
    }

    public override int GetHashCode()
    {
        return minTries.GetHashCode() * 3 + maxTries * 27 << 26;
    }
}
