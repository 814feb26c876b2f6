/*
 * Checks the static Messenger: typed listeners receive broadcasts, and adding a CleanMessenger
 * drops the listeners of events not marked permanent while LivesUpdated keeps its own.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MessengerTests : GameTest
{
	[Fact]
	public void TypedBroadcastsReachListenersAndOnlyPermanentEventsSurviveCleanMessenger()
	{
		var got = new List<string>();
		Messenger.Callback<int, string> onScored = (points, who) => got.Add(who + points);
		Messenger.AddListener<int, string>("Scored", onScored);
		Messenger.AddListener("LivesUpdated", () => got.Add("lives"));
		Messenger.MarkAsPermanent("LivesUpdated");

		Messenger.Broadcast("Scored", 10, "a");
		Messenger.Broadcast("NobodyListens");
		// A removal with a different signature and a delegate that was never added leaves onScored
		// in place, so the next broadcast still adds "b5".
		Messenger.RemoveListener<int>("Scored", delegate (int x) { });
		Messenger.Broadcast("Scored", 5, "b");
		Assert.Equal(new[] { "a10", "b5" }, got);

		// The component does its cleaning as soon as it is added: the next Scored broadcast
		// reaches nobody, while the permanent LivesUpdated still adds "lives".
		new GameObject("Cleaner").AddComponent<CleanMessenger>();
		Messenger.Broadcast("Scored", 1, "c");
		Messenger.Broadcast("LivesUpdated");
		Assert.Equal(new[] { "a10", "b5", "lives" }, got);

		Messenger.RemoveListener<int, string>("Scored", onScored);
	}
}
