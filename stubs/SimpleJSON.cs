// Stand-in for SimpleJSON: a small JSON tree; parsing is handed to System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string aText) {
			if (string.IsNullOrWhiteSpace(aText)) {
				return null;
			}
			using (var doc = JsonDocument.Parse(aText)) {
				return From(doc.RootElement);
			}
		}

		private static JSONNode From(JsonElement aElement) {
			switch (aElement.ValueKind) {
				case JsonValueKind.Object:
					var o = new JSONObject();
					foreach (var p in aElement.EnumerateObject()) {
						o.Add(p.Name, From(p.Value));
					}
					return o;
				case JsonValueKind.String: return new JSONString(aElement.GetString());
				case JsonValueKind.Number: return new JSONNumber(aElement.GetDouble());
				case JsonValueKind.True: return new JSONBool(true);
				case JsonValueKind.False: return new JSONBool(false);
				case JsonValueKind.Null: return new JSONNull();
			}
			// Arrays are not handled in this stub and throw here, unlike SimpleJSON, which parses
			// them into a JSONArray.
			throw new JsonException("[JSON] Unsupported value: " + aElement.ValueKind);
		}
	}

	public abstract class JSONNode {
		// A leaf's value as text; its JSON form too, but for strings.
		protected string theValue = "";

		/// <summary>
		/// A missing key gives a new JSONNull in this stub, unlike SimpleJSON, whose JSONObject
		/// returns a lazy creator node.
		/// </summary>
		public virtual JSONNode this[string aKey] {
			get { return new JSONNull(); }
		}

		public string Value {
			get { return theValue; }
		}

		public bool AsBool {
			get { return bool.TryParse(theValue, out var b) && b; }
		}

		public int AsInt {
			get { return double.TryParse(theValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0; }
		}

		public bool IsNull {
			get { return this is JSONNull; }
		}

		public bool IsString {
			get { return this is JSONString; }
		}

		public override string ToString() {
			return theValue;
		}
	}

	public class JSONObject : JSONNode {
		private readonly Dictionary<string, JSONNode> theItems = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey] {
			get { return theItems.TryGetValue(aKey, out var n) ? n : new JSONNull(); }
		}

		public void Add(string aKey, JSONNode aItem) {
			theItems[aKey] = aItem;
		}

		public override string ToString() {
			return "{" + string.Join(",", theItems.Select(i => JsonSerializer.Serialize(i.Key) + ":" + i.Value.ToString())) + "}";
		}
	}

	public class JSONString : JSONNode {
		public JSONString(string aValue) {
			theValue = aValue;
		}

		public override string ToString() {
			return JsonSerializer.Serialize(theValue);
		}
	}

	public class JSONNumber : JSONNode {
		public JSONNumber(double aValue) {
			theValue = aValue.ToString(CultureInfo.InvariantCulture);
		}
	}

	public class JSONBool : JSONNode {
		public JSONBool(bool aValue) {
			theValue = aValue ? "true" : "false";
		}
	}

	public class JSONNull : JSONNode {
		public override string ToString() {
			return "null";
		}
	}
}
