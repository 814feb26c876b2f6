// Stand-in for the Unity engine: the Java bridge; a Java class is served by the C# type of the same full name in any loaded
// assembly (the plugin stand-ins), called by reflection; no such type throws AndroidJavaException.
using System;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance, Static = BindingFlags.Public | BindingFlags.Static;
		readonly Type type;
		readonly object target;

		public AndroidJavaObject(string className, params object[] args)
		{
			type = Find(className);
			if (!(this is AndroidJavaClass))
				target = Invoke(() => Activator.CreateInstance(type, Unwrap(args)));
		}

		AndroidJavaObject(object target)
		{
			this.target = target;
			type = target.GetType();
		}

		static Type Find(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className.Replace('/', '.'));
				if (t != null)
					return t;
			}
			Type p = Assembly.Load("Plugins").GetType(className.Replace('/', '.'));
			if (p != null)
				return p;
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		static object[] Unwrap(object[] args)
		{
			object[] a = (object[])args.Clone();
			for (int i = 0; i < a.Length; i++)
				if (a[i] is AndroidJavaObject)
					a[i] = ((AndroidJavaObject)a[i]).target ?? ((AndroidJavaObject)a[i]).type;
			return a;
		}

		static object Invoke(Func<object> call)
		{
			try
			{
				return call();
			}
			catch (TargetInvocationException e)
			{
				throw new AndroidJavaException(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
			}
			catch (MissingMemberException e)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + e.Message);
			}
		}

		static T Wrap<T>(object value)
		{
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)(value != null ? new AndroidJavaObject(value) : null) : (T)value;
		}

		object Member(string name, BindingFlags flags, object[] args)
		{
			return Invoke(() => type.InvokeMember(name, flags, null, target, Unwrap(args)));
		}

		public void Call(string methodName, params object[] args)
		{
			Member(methodName, Instance | BindingFlags.InvokeMethod, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Wrap<T>(Member(methodName, Instance | BindingFlags.InvokeMethod, args));
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Wrap<T>(Member(methodName, Static | BindingFlags.InvokeMethod, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			// GetStatic here also reads a public static property, unlike Unity, which reads only a
			// Java static field.
			return Wrap<T>(Member(fieldName, Static | BindingFlags.GetField | BindingFlags.GetProperty, new object[0]));
		}

		/// <summary>
		/// Does nothing in this stub; Unity's Dispose releases the Java object reference.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
