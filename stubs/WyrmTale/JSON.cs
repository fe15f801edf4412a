// Stand-in for WyrmTale's JSON class (WyrmTale.JSON): a JSON object as a dictionary of fields, parsed and written by
// System.Text.Json. Nested objects are JSON instances, arrays object[]; numbers long or double. Missing keys read as
// "", 0, false, an empty JSON or an empty array.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WyrmTale
{
	/// <summary>
	/// Parses text through JsonDocument into a tree of these objects (fields map names to values)
	/// and writes the tree back recursively through Utf8JsonWriter. The To… readers convert one
	/// field to the wanted type.
	/// </summary>
	public class JSON
	{
		public Dictionary<string, object> fields = new Dictionary<string, object>();
		public bool multiline;

		public object this[string fieldName]
		{
			get { object v; return fields.TryGetValue(fieldName, out v) ? v : null; }
			set { fields[fieldName] = value; }
		}

		public string serialized
		{
			get
			{
				using (MemoryStream ms = new MemoryStream())
				{
					using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = multiline, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
						Write(w, this);
					return Encoding.UTF8.GetString(ms.ToArray());
				}
			}
			set
			{
				JsonDocumentOptions o = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
				using (JsonDocument doc = JsonDocument.Parse(value, o))
					fields = ((JSON)Read(doc.RootElement)).fields;
			}
		}

		public override string ToString() { return serialized; }

		public string ToString(string fieldName)
		{
			object v = this[fieldName];
			return v == null ? "" : v as string ?? System.Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public int ToInt(string fieldName)
		{
			object v = this[fieldName];
			return v == null ? 0 : v is string ? int.Parse((string)v, CultureInfo.InvariantCulture) : (int)System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
		}

		public float ToFloat(string fieldName)
		{
			object v = this[fieldName];
			return v == null ? 0f : System.Convert.ToSingle(v, CultureInfo.InvariantCulture);
		}

		public bool ToBoolean(string fieldName)
		{
			object v = this[fieldName];
			return v != null && System.Convert.ToBoolean(v, CultureInfo.InvariantCulture);
		}

		public JSON ToJSON(string fieldName)
		{
			return this[fieldName] as JSON ?? new JSON();
		}

		public JSON[] ToArray(string fieldName)
		{
			return ToArray<JSON>(fieldName);
		}

		public T[] ToArray<T>(string fieldName)
		{
			IList list = this[fieldName] as IList;
			if (list == null) return new T[0];
			T[] a = new T[list.Count];
			for (int i = 0; i < a.Length; i++)
				a[i] = list[i] is T ? (T)list[i] : (T)System.Convert.ChangeType(list[i], typeof(T), CultureInfo.InvariantCulture);
			return a;
		}

		public Dictionary<string, object> ToDictionary()
		{
			return new Dictionary<string, object>(fields);
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					JSON j = new JSON();
					foreach (JsonProperty p in e.EnumerateObject()) j.fields[p.Name] = Read(p.Value);
					return j;
				case JsonValueKind.Array:
					List<object> items = new List<object>();
					foreach (JsonElement x in e.EnumerateArray()) items.Add(Read(x));
					return items.ToArray();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		static void Write(Utf8JsonWriter w, object v)
		{
			if (v == null) w.WriteNullValue();
			else if (v is JSON) Write(w, ((JSON)v).fields);
			else if (v is string || v is char || v is Enum) w.WriteStringValue(v.ToString());
			else if (v is bool) w.WriteBooleanValue((bool)v);
			else if (v is float) w.WriteNumberValue((float)v);
			else if (v is double || v is decimal) w.WriteNumberValue(System.Convert.ToDouble(v, CultureInfo.InvariantCulture));
			else if (v is IConvertible) w.WriteNumberValue(System.Convert.ToInt64(v, CultureInfo.InvariantCulture));
			else if (v is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry d in (IDictionary)v) { w.WritePropertyName(d.Key.ToString()); Write(w, d.Value); }
				w.WriteEndObject();
			}
			else if (v is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object x in (IEnumerable)v) Write(w, x);
				w.WriteEndArray();
			}
			else w.WriteStringValue(v.ToString());
		}
	}
}
