// Stand-in for MiniJSON: parsing and writing handed on to System.Text.Json, with MiniJSON's types (Dictionary<string,object>, List<object>, long, double, bool, string).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		static readonly JsonWriterOptions writeOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Invalid JSON gives null, as MiniJSON does.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, readOptions))
				{
					return Read(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = Read(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Read(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					// MiniJSON chooses long only when the text has no '.', so 1e3 gives long 0
					// there; here it gives double 1000.
					return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writeOptions))
			{
				Write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		// As MiniJSON: lists, dictionaries (keys by ToString), numbers; NaN/Infinity raw; anything else (enums too) as its ToString() string.
		static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null:
					w.WriteNullValue();
					break;
				case string s:
					w.WriteStringValue(s);
					break;
				case bool b:
					w.WriteBooleanValue(b);
					break;
				case IList list:
					w.WriteStartArray();
					foreach (object item in list)
					{
						Write(w, item);
					}
					w.WriteEndArray();
					break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						w.WritePropertyName(entry.Key.ToString());
						Write(w, entry.Value);
					}
					w.WriteEndObject();
					break;
				case char c:
					w.WriteStringValue(c.ToString());
					break;
				case float or double when !double.IsFinite(Convert.ToDouble(value)):
					w.WriteRawValue(Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture), true);
					break;
				case float f:
					w.WriteNumberValue(f);
					break;
				case double or decimal:
					w.WriteNumberValue(Convert.ToDouble(value));
					break;
				// Exact integers here; MiniJSON writes every number through a double, losing
				// digits above 2^53.
				case sbyte or byte or short or ushort or int or uint or long:
					w.WriteNumberValue(Convert.ToInt64(value));
					break;
				case ulong u:
					w.WriteNumberValue(u);
					break;
				default:
					w.WriteStringValue(value.ToString());
					break;
			}
		}
	}
}
