/*
 * Stores a JSON object as a name-to-value map and converts it in both directions with
 * System.Text.Json. FromJSONString parses into a JsonDocument, and Read walks it recursively.
 * ToJSONString runs Write, which walks the members recursively onto a Utf8JsonWriter and picks a
 * JSON form from each value's runtime type, passing unknown types to JsonSerializer with public
 * fields included.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace CyroNor
{
	/// <summary>
	/// The JSON object of every request and reply: named members, a missing one reads as null.
	/// Arrays parse as ArrayList, objects as ExpandoObject, whole numbers as int (long past its
	/// range) and fractions as float.
	/// </summary>
	public class ExpandoObject
	{
		private readonly Dictionary<string, object> mMembers = new Dictionary<string, object>();

		public object this[string name]
		{
			get
			{
				object value;
				// A missing member and one set to null read the same here; only HasMember tells
				// them apart.
				return mMembers.TryGetValue(name, out value) ? value : null;
			}
			set { mMembers[name] = value; }
		}

		public bool HasMember(string name)
		{
			return mMembers.ContainsKey(name);
		}

		public void SetMember(string name, object value)
		{
			mMembers[name] = value;
		}

		public IEnumerable<string> GetDynamicMemberNames()
		{
			// Returns a copy, so a caller may set members while looping over the names.
			return new List<string>(mMembers.Keys);
		}

		public string ToJSONString()
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(writer, this);
			}
			// The using block has already disposed the writer, which flushes its buffered bytes;
			// reading the stream inside the block could miss the tail.
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>Null when the text is not a JSON object.</summary>
		public static ExpandoObject FromJSONString(string json)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					// A valid document whose root is an array, string or number is not an object,
					// so the cast gives null as well.
					return Read(doc.RootElement) as ExpandoObject;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					ExpandoObject obj = new ExpandoObject();
					foreach (JsonProperty p in e.EnumerateObject())
						obj[p.Name] = Read(p.Value);
					return obj;
				case JsonValueKind.Array:
					ArrayList list = new ArrayList();
					foreach (JsonElement item in e.EnumerateArray())
						list.Add(Read(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					int i;
					long l;
					// Int32 is tried before Int64, so 42 gives int and 3000000000 gives long. 1.5
					// fails both and becomes float, parsed with the invariant culture so a
					// comma-decimal locale does not break it. Numbers beyond long also become
					// float and lose precision.
					if (e.TryGetInt32(out i)) return i;
					if (e.TryGetInt64(out l)) return l;
					return float.Parse(e.GetRawText(), CultureInfo.InvariantCulture);
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		private static void Write(Utf8JsonWriter writer, object value)
		{
			// The order of the branches matters. string comes before the IEnumerable branch, since
			// a string is enumerable. Enum comes before the integer branch, since an enum is
			// IConvertible with an integer type code, and it is written as its name.
			if (value == null)
				writer.WriteNullValue();
			else if (value is ExpandoObject)
			{
				writer.WriteStartObject();
				foreach (KeyValuePair<string, object> p in ((ExpandoObject)value).mMembers)
				{
					writer.WritePropertyName(p.Key);
					Write(writer, p.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry p in (IDictionary)value)
				{
					// Keys of other dictionaries become property names through invariant text, so
					// int key 5 gives "5".
					writer.WritePropertyName(Convert.ToString(p.Key, CultureInfo.InvariantCulture));
					Write(writer, p.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is string || value is char || value is Enum)
				writer.WriteStringValue(value.ToString());
			else if (value is bool)
				writer.WriteBooleanValue((bool)value);
			else if (value is float)
				writer.WriteNumberValue((float)value);
			else if (value is double)
				writer.WriteNumberValue((double)value);
			else if (value is decimal)
				writer.WriteNumberValue((decimal)value);
			else if (value is IConvertible && ((IConvertible)value).GetTypeCode() >= TypeCode.SByte && ((IConvertible)value).GetTypeCode() <= TypeCode.UInt64)
				writer.WriteNumberValue(Convert.ToDecimal(value));
			else if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value)
					Write(writer, item);
				writer.WriteEndArray();
			}
			else
				JsonSerializer.Serialize(writer, value, value.GetType(), new JsonSerializerOptions { IncludeFields = true });
		}
	}
}
