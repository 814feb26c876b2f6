// Stand-in for the receipt-verification SDK: no purchase verifies; the reply (code 1, invalid) is sent at once to Receive(string) on the object named at Init.
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Cytera.DI
{
	public static class InAppPurchase
	{
		static string receiver;

		public static void Init(string gameObjectName)
		{
			receiver = gameObjectName;
		}

		public static void VerifyPurchase(Dictionary<string, object> purchase)
		{
			GameObject target = GameObject.Find(receiver);
			if (target != null)
			{
				target.SendMessage("Receive", Json.Serialize(new Dictionary<string, object> { { "code", 1 }, { "message", "purchase not verified: receipt is invalid" } }));
			}
		}

		public static Dictionary<string, object> VerificationResult(string response) => Json.Deserialize(response) as Dictionary<string, object>;
	}
}
