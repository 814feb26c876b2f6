using System;
using UnityEngine;

/// <summary>
/// Device clock corrected by the server offset that AppConfig stores in "unbiasedOffset" (server
/// Date header minus SimpleNow, in seconds).
/// </summary>
public class UnbiasedTime
{
	static UnbiasedTime instance;

	public static UnbiasedTime Instance
	{
		get
		{
			if (instance == null)
				instance = new UnbiasedTime();
			return instance;
		}
	}

	public DateTime Now()
	{
		return SimpleNow().AddSeconds(PlayerPrefs.GetInt("unbiasedOffset", 0));
	}

	public DateTime UtcNow()
	{
		return DateTime.UtcNow.AddSeconds(PlayerPrefs.GetInt("unbiasedOffset", 0));
	}

	public DateTime SimpleNow()
	{
		return DateTime.Now;
	}
}
