// Stand-in for the iOS music-player native plugin: no outside music player plays here.
using System;

public class IPodPlayerEventsHandler
{
	public static event Action OnIPodPlayStatusChecked;

	public static IPodPlayerEventsHandler Instance { get; } = new IPodPlayerEventsHandler();

	public bool IsIPodPlaying => false;
}
