// Stand-in for the Unity engine: JsonUtility on System.Text.Json, writing what Unity serializes (public and [SerializeField] fields, no properties).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions plain = Options(false), pretty = Options(true);

		static JsonSerializerOptions Options(bool indented)
		{
			JsonSerializerOptions o = new JsonSerializerOptions { WriteIndented = indented, IndentSize = 4, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals, TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UnityFields } } };
			o.Converters.Add(new StringConverter());
			o.Converters.Add(new BytesConverter());
			return o;
		}

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// No [Serializable] check is made on a field's type, so a field of a plain
					// class is written here, while Unity's JsonUtility skips fields of classes
					// that lack [Serializable].
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField")))
					{
						yield return f;
					}
				}
			}
		}

		static void UnityFields(JsonTypeInfo ti)
		{
			// Only object contracts are rewritten, so dictionaries keep the System.Text.Json
			// handling and a Dictionary field is written out here, unlike Unity's JsonUtility,
			// which leaves dictionaries out.
			if (ti.Kind != JsonTypeInfoKind.Object)
			{
				return;
			}
			ti.Properties.Clear();
			foreach (FieldInfo f in Fields(ti.Type))
			{
				JsonPropertyInfo p = ti.CreateJsonPropertyInfo(f.FieldType, f.Name);
				p.Get = f.GetValue;
				p.Set = f.SetValue;
				ti.Properties.Add(p);
			}
		}

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint) { return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : plain); }

		class StringConverter : JsonConverter<string>
		{
			public override bool HandleNull { get { return true; } }
			public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) { return reader.GetString() ?? ""; }
			public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options) { writer.WriteStringValue(value ?? ""); }
		}

		class BytesConverter : JsonConverter<byte[]>
		{
			public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) { return JsonSerializer.Deserialize<int[]>(ref reader).Select(b => (byte)b).ToArray(); }
			public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options) { JsonSerializer.Serialize(writer, value.Select(b => (int)b), options); }
		}
	}
}
