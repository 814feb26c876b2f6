// Stand-in for the Unity engine: UnityEngine.Assertions.Assert (logs an error on failure, as Unity does by default).
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		static void Check(bool ok, string message)
		{
			if (!ok)
				Debug.LogError("Assertion failed. " + message);
		}

		static bool IsNullValue(object value)
		{
			return value == null || value is Object o && !o;
		}

		public static void IsTrue(bool condition, string message = null)
		{
			Check(condition, message ?? "Value was False");
		}

		public static void IsFalse(bool condition, string message = null)
		{
			Check(!condition, message ?? "Value was True");
		}

		public static void IsNull(object value, string message = null)
		{
			Check(IsNullValue(value), message ?? "Value was not Null");
		}

		public static void IsNotNull(object value, string message = null)
		{
			Check(!IsNullValue(value), message ?? "Value was Null");
		}

		public static void AreEqual<T>(T expected, T actual, string message = null)
		{
			Check(EqualityComparer<T>.Default.Equals(expected, actual), message ?? "Values are not equal. Expected: " + expected + " Actual: " + actual);
		}

		public static void AreNotEqual<T>(T expected, T actual, string message = null)
		{
			Check(!EqualityComparer<T>.Default.Equals(expected, actual), message ?? "Values are equal: " + actual);
		}
	}
}
