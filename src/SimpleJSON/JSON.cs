/*
 * Forwards a JSON string to JSONNode.Parse and returns the parsed node.
 */
using UnityEngine;

using SimpleJSON;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string aJSON) {
			return JSONNode.Parse(aJSON);
		}
	}
}
