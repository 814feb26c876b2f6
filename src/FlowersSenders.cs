/*
 * Records, per roadblock, which friend sent flowers into which place. The data lives in memory as
 * three parallel lists and is mirrored by one comma-separated save string. Every public method
 * runs Init lazily on first use, which parses the saved string so that index i in roadblocksIds,
 * flowersPlaces and flowersSendersIds describes one record. Add appends to the lists and the
 * string, then saves the whole string again. Lookups scan the lists in insertion order and stop at
 * the first match.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Flowers senders.
/// </summary>
public static class FlowersSenders
{
	private static List<string> roadblocksIds = null;
	private static List<int> flowersPlaces;
	private static List<string> flowersSendersIds;
	/// <summary>
	/// In the saved form each record is written as roadblock-place-sender, and records are joined
	/// by commas, for example "r1-2-a,r1-3-b".
	/// </summary>
	private static string flowersSendersCodified;
	private static bool initialized = false;

	/// <summary>
	/// Loads the data from the save file to memory.
	/// </summary>
	private static void Init()
	{
		roadblocksIds = new List<string>(3);
		flowersPlaces = new List<int>(3);
		flowersSendersIds = new List<string>(3);

		// Try load friends data from save file.
		flowersSendersCodified = Singleton<SaveManager>.Instance.User
			.GetStringProgressPref("FlowersSenders", string.Empty);

		if (!string.IsNullOrEmpty(flowersSendersCodified))
		{
			// Worked trace: "r1-2-a,r1-3-b" splits into two records, and each record splits on '-'
			// into three parts. This gives roadblocksIds [r1, r1], flowersPlaces [2, 3] and
			// flowersSendersIds [a, b].
			string[] raw = flowersSendersCodified.Split(',');
			if ((raw != null) && (raw.Length > 0))
			{
				string[] detail = null;
				for (int i = 0, count1 = raw.Length; i < count1; i++)
				{
					detail = raw[i].Split('-');
					if ((detail != null) && (detail.Length > 0))
					{
						// The loop steps by three, so one well-formed record adds exactly one
						// entry to each list.
						for (int j = 0; j < detail.Length; j += 3)
						{
							roadblocksIds.Add(detail[j]);
							flowersPlaces.Add(int.Parse(detail[j + 1]));
							flowersSendersIds.Add(detail[j + 2]);
						}
					}
				}
			}
		}

		// A length mismatch is only logged; the parsed lists are kept. The lookups below check
		// index bounds against the second list before reading it.
		if ((roadblocksIds.Count != flowersPlaces.Count) 
			|| (roadblocksIds.Count != flowersSendersIds.Count))
		{
			Debug.LogError("FlowersSenders, lists must be the same number of elements.");
		}

		initialized = true;
	}

	/// <summary>
	/// Returns the index of the specified place, or -1 if the list does not contain it.
	/// </summary>
	/// <returns>The index of the place.</returns>
	/// <param name="roadblockId">Current roadblock id.</param>
	/// <param name="place">Place.</param>
	public static int ContainsPlace(string roadblockId, int place)
	{
		if (!initialized)
		{
			Init();
		}

		// The result is the first index where both roadblock and place match. With the trace
		// above, r1 place 3 gives 1 and r1 place 5 gives -1.
		int result = -1;
		for (int i = 0, count = roadblocksIds.Count; i < count; i++)
		{
			if ((roadblocksIds[i] == roadblockId) 
				&& (i < flowersPlaces.Count) 
				&& (flowersPlaces[i] == place))
			{
				result = i;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Return true if the list contains the specified facebookId.
	/// </summary>
	/// <returns>The identifier.</returns>
	/// <param name="roadblockId">Current roadblock id.</param>
	/// <param name="facebookId">Identifier.</param>
	public static bool ContainsId(string roadblockId, string facebookId)
	{
		if (!initialized)
		{
			Init();
		}

		bool result = false;
		for (int i = 0, count = roadblocksIds.Count; i < count; i++)
		{
			if ((roadblocksIds[i] == roadblockId) 
				&& (i < flowersSendersIds.Count) 
				&& (flowersSendersIds[i] == facebookId))
			{
				result = true;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Return the id relative to a place in the list.
	/// </summary>
	/// <returns>The identifier by place.</returns>
	/// <param name="roadblockId">Current roadblock id.</param>
	/// <param name="place">Place.</param>
	public static string GetIdByPlace(string roadblockId, int place)
	{
		if (!initialized)
		{
			Init();
		}

		// The result is string.Empty when no record matches. For example, r1 place 3 gives b and
		// r1 place 5 gives an empty string.
		string result = string.Empty;
		int check = ContainsPlace(roadblockId, place);
		if ((check >= 0) && (check < flowersSendersIds.Count))
		{
			result = flowersSendersIds[check];
		}
		return result;
	}

	/// <summary>
	/// Add the specified place and id.
	/// </summary>
	/// <param name="roadblockId">Current roadblock id.</param>
	/// <param name="place">Place.</param>
	/// <param name="friendId">Identifier.</param>
	public static void Add(string roadblockId, int place, string friendId)
	{
		if (!initialized)
		{
			Init();
		}

		// There is no duplicate check. Adding the same roadblock and place twice appends a second
		// record, and lookups by place keep returning the earlier one.
		roadblocksIds.Add(roadblockId);
		flowersPlaces.Add(place);
		flowersSendersIds.Add(friendId);

		// A comma is added only when a record already exists, so the string never starts with one.
		// For example, adding r2, 1, c to "r1-2-a" gives "r1-2-a,r2-1-c".
		if (!string.IsNullOrEmpty(flowersSendersCodified))
		{
			flowersSendersCodified += ","+ roadblockId +"-"+ place +"-"+ friendId;
		}
		else
		{
			flowersSendersCodified = roadblockId +"-"+ place +"-"+ friendId;
		}

		// Save the information in the save file.
		Singleton<SaveManager>.Instance.User
			.SetStringProgressPref("FlowersSenders", flowersSendersCodified);
	}

	/// <summary>
	/// Gets the senders identifiers filtered by asociated roadblock.
	/// </summary>
	/// <returns>The flowers senders identifiers.</returns>
	/// <param name="roadblockId">Roadblock identifier.</param>
	public static List<string> GetFlowersSendersIds(string roadblockId)
	{
		if (!initialized)
		{
			Init();
		}

		// Returns null rather than an empty list when the roadblock has no senders, so callers
		// must check for null.
		List<string> result = null;
		for (int i = 0, count = roadblocksIds.Count; i < count; i++)
		{
			if ((roadblocksIds[i] == roadblockId)
			    && (i < flowersSendersIds.Count))
			{
				if (result == null)
				{
					result = new List<string>(3);
				}
				result.Add(flowersSendersIds[i]);
			}
		}
		return result;
	}
}
