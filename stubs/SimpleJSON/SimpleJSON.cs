// Small working replacement of SimpleJSON (the library the game's Quests use): real JSON parsing and
// writing, base64 save/load. Written from the game's calls; only the members they use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON {
	// Base of every node. Missing keys and indexes read as a real null (== is not overloaded).
	public class JSONNode {
		public virtual JSONNode this[string key] { get { return null; } set { } }
		public virtual JSONNode this[int index] { get { return null; } }
		public virtual string Value { get { return ""; } set { } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		public JSONClass AsObject { get { return this as JSONClass; } }
		public JSONArray AsArray { get { return this as JSONArray; } }

		public int AsInt {
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; }
			set { Value = value.ToString(CultureInfo.InvariantCulture); }
		}

		// Casts to object so == never picks string equality through the implicit conversion.
		public static implicit operator string(JSONNode node) { return (object)node == null ? null : node.Value; }
		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }

		public override string ToString() {
			return Write(new StringBuilder(), this).ToString();
		}

		public string SaveToBase64() {
			// This encodes the JSON text itself, unlike SimpleJSON, whose SaveToBase64 encodes its
			// binary stream format. So LoadFromBase64 here reads only this text form.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(ToString()));
		}

		public static JSONNode LoadFromBase64(string data) {
			return Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
		}

		// Scalars become JSONData holding their text, null a null node; blank text gives null, bad text throws.
		public static JSONNode Parse(string text) {
			if (string.IsNullOrWhiteSpace(text)) return null;
			var parser = new Parser(text);
			var node = parser.ReadValue();
			parser.End();
			return node;
		}

		internal virtual void Write(StringBuilder sb) { Quote(sb, Value); }

		internal static StringBuilder Write(StringBuilder sb, JSONNode node) {
			if ((object)node == null) sb.Append("null"); else node.Write(sb);
			return sb;
		}

		internal static void Quote(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (var c in s) {
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c == '\n') sb.Append("\\n");
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			sb.Append('"');
		}

		private class Parser {
			private readonly string s;
			private int pos;
			public Parser(string s) { this.s = s; }
			private Exception Error(string what) {
				return new FormatException(string.Format("JSON: {0} at position {1}", what, pos));
			}
			private char Peek() {
				while (pos < s.Length && " \t\n\r".IndexOf(s[pos]) >= 0) pos++;
				if (pos >= s.Length) throw Error("unexpected end");
				return s[pos];
			}
			private bool Next(char c) {
				Peek();
				return At(c, c);
			}
			private void Expect(char c) {
				if (!Next(c)) throw Error("expected '" + c + "'");
			}
			public void End() {
				if (s.Substring(pos).Trim(' ', '\t', '\n', '\r').Length > 0) throw Error("trailing characters");
			}
			private bool Word(string w) {
				if (pos + w.Length > s.Length || string.CompareOrdinal(s, pos, w, 0, w.Length) != 0) return false;
				pos += w.Length;
				return true;
			}
			private bool Digits() {
				int start = pos;
				while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') pos++;
				return pos > start;
			}
			private bool At(char a, char b) {
				if (pos >= s.Length || (s[pos] != a && s[pos] != b)) return false;
				pos++;
				return true;
			}

			public JSONNode ReadValue() {
				char c = Peek();
				if (Next('{')) {
					var obj = new JSONClass();
					if (Next('}')) return obj;
					do {
						if (Peek() != '"') throw Error("expected a key");
						var key = ReadString();
						Expect(':');
						obj.Add(key, ReadValue());
					} while (Next(','));
					Expect('}');
					return obj;
				}
				if (Next('[')) {
					var arr = new JSONArray();
					if (Next(']')) return arr;
					do arr.Add(ReadValue()); while (Next(','));
					Expect(']');
					return arr;
				}
				if (c == '"') return new JSONData(ReadString());
				if (Word("true") || Word("false")) return new JSONData(c == 't' ? "true" : "false");
				if (Word("null")) return null;
				int start = pos;
				At('-', '-');
				if (!Digits()) throw Error("unexpected character");
				if (At('.', '.') && !Digits()) throw Error("bad number");
				if (At('e', 'E')) {
					At('+', '-');
					if (!Digits()) throw Error("bad number");
				}
				return new JSONData(s.Substring(start, pos - start));
			}

			private string ReadString() {
				pos++;
				var sb = new StringBuilder();
				while (true) {
					if (pos >= s.Length) throw Error("unterminated string");
					char c = s[pos++];
					if (c == '"') return sb.ToString();
					if (c < ' ') throw Error("control character in string");
					if (c != '\\') {
						sb.Append(c);
						continue;
					}
					if (pos >= s.Length) throw Error("unterminated string");
					c = s[pos++];
					int i = "\"\\/bfnrt".IndexOf(c), code;
					if (i >= 0) {
						sb.Append("\"\\/\b\f\n\r\t"[i]);
					} else if (c == 'u' && pos + 4 <= s.Length
							&& int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) {
						sb.Append((char)code);
						pos += 4;
					} else {
						throw Error("bad escape");
					}
				}
			}
		}
	}

	// A scalar: numbers, bools and strings all keep their text here and are written as strings.
	public class JSONData : JSONNode {
		private string value;

		public JSONData(string value) { this.value = value ?? ""; }
		public JSONData(int value) { this.value = value.ToString(CultureInfo.InvariantCulture); }
		public override string Value { get { return value; } set { this.value = value ?? ""; } }
	}

	// A JSON object; keys keep their insertion order, and setting an existing key replaces it in place.
	public class JSONClass : JSONNode, IEnumerable {
		private readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();
		private readonly List<string> order = new List<string>();

		public override JSONNode this[string key] {
			// A missing or null key gives null here. SimpleJSON instead returns a lazy-creator
			// node that compares equal to null and adds itself to the object when assigned.
			get { JSONNode node; return key != null && items.TryGetValue(key, out node) ? node : null; }
			set { Add(key, value); }
		}

		public void Add(string key, JSONNode value) {
			if (!items.ContainsKey(key)) order.Add(key);
			items[key] = value;
		}

		public override IEnumerable<JSONNode> Childs {
			get {
				foreach (var key in order)
					yield return items[key];
			}
		}

		public IEnumerator GetEnumerator() {
			foreach (var key in order)
				yield return new KeyValuePair<string, JSONNode>(key, items[key]);
		}

		internal override void Write(StringBuilder sb) {
			sb.Append('{');
			for (var i = 0; i < order.Count; i++) {
				if (i > 0) sb.Append(',');
				Quote(sb, order[i]);
				sb.Append(':');
				Write(sb, items[order[i]]);
			}
			sb.Append('}');
		}
	}

	// A JSON array; out-of-range reads give null and out-of-range removals do nothing.
	public class JSONArray : JSONNode, IEnumerable {
		private readonly List<JSONNode> items = new List<JSONNode>();

		public int Count { get { return items.Count; } }
		/// <summary>
		/// Out-of-range indexes give null here, where SimpleJSON returns a lazy-creator node.
		/// </summary>
		public override JSONNode this[int index] { get { return index >= 0 && index < items.Count ? items[index] : null; } }
		public void Add(JSONNode item) { items.Add(item); }
		public void Remove(int index) {
			if (index >= 0 && index < items.Count) items.RemoveAt(index);
		}

		public override IEnumerable<JSONNode> Childs { get { return items.AsReadOnly(); } }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }

		internal override void Write(StringBuilder sb) {
			sb.Append('[');
			for (var i = 0; i < items.Count; i++) {
				if (i > 0) sb.Append(',');
				Write(sb, items[i]);
			}
			sb.Append(']');
		}
	}
}
