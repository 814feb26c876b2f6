// Stand-in for the Unity engine: MonoBehaviour (coroutines, Invoke by name).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Runner.StartRoutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = value != null ? Runner.Method(GetType(), methodName, 1, value.GetType()) ?? Runner.Method(GetType(), methodName, 0) : Runner.Method(GetType(), methodName, 0) ?? Runner.Method(GetType(), methodName, 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Runner.StartRoutine(this, e, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Runner.StopRoutines(this, c => c == routine);
		}

		public void StopCoroutine(string methodName)
		{
			Runner.StopRoutines(this, c => c.method == methodName);
		}

		public void StopAllCoroutines()
		{
			Runner.StopRoutines(this, null);
		}

		public void Invoke(string methodName, float time)
		{
			Runner.Invoke(this, methodName, time, 0f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Runner.Invoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Runner.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Runner.CancelInvokes(this, methodName);
		}
	}
}
