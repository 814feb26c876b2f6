// Stand-in for the Unity engine: UnityEngine.Assertions.Assert (its namespace, which game files name in a using; none of its checks is called).
namespace UnityEngine.Assertions
{
	public static class Assert
	{
	}
}
