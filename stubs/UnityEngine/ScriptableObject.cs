// Stand-in for the Unity engine: ScriptableObject and TextAsset.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>
	/// CreateInstance may call a non-public parameterless constructor, then sends Awake and
	/// OnEnable in that order; TextAsset keeps the raw bytes and decodes them on each text read.
	/// </summary>
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var o = (ScriptableObject)Activator.CreateInstance(type, true);
			Runner.Send(o, "Awake");
			Runner.Send(o, "OnEnable");
			return o;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this("")
		{
		}

		public TextAsset(string text)
		{
			data = Encoding.UTF8.GetBytes(text);
		}

		internal TextAsset(byte[] bytes)
		{
			data = bytes;
		}

		public string text
		{
			get { return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); }
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}
}
