// Stand-in for the Unity engine (part): immediate-mode GUI, the renderer's stand-in. Each call records what it
// would draw this frame (GUI.drawn); text fields take what the host types (Engine.TypeLine) while focused.
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public class GUIStyleState {
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle {
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();

		/// <summary>Half the font size a character, 1.2 font sizes a line (13 when no size is set).</summary>
		public Vector2 CalcSize(GUIContent content) {
			float size = fontSize > 0 ? fontSize : 13;
			return new Vector2(content.text.Length * size * 0.5f, size * 1.2f);
		}
	}

	public class GUIContent {
		public static GUIContent none = new GUIContent("");

		public string text;

		public GUIContent(string text) { this.text = text; }
	}

	/// <summary>A skin gives each style name one shared style; a name it lacks gets a style whose background is a
	/// blank placeholder texture.</summary>
	public class GUISkin : Object {
		Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle GetStyle(string name) {
			GUIStyle style;
			if (!styles.TryGetValue(name, out style)) {
				style = new GUIStyle();
				style.normal.background = new Texture2D(32, 32) { name = name };
				styles[name] = style;
			}
			return style;
		}
	}

	/// <summary>One thing drawn: a Label, Box, Texture or TextField, its rect in GUI coordinates and its colour.</summary>
	public class Drawn {
		public string kind, text;
		public Rect rect;
		public Texture texture;
		public Color color;
	}

	public static class GUI {
		static readonly GUISkin defaultSkin = new GUISkin { name = "Default" };
		static GUISkin current;
		static string nextControlName, focused;
		internal static string typed;

		/// <summary>What the last frame drew, in order.</summary>
		public static List<Drawn> drawn = new List<Drawn>();

		public static GUISkin skin { get { return current ?? defaultSkin; } set { current = value; } }
		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; }

		internal static void BeginFrame() { drawn = new List<Drawn>(); }

		internal static void BeginCall() {
			current = null;
			color = Color.white;
			matrix = Matrix4x4.identity;
			depth = 0;
		}

		static void Record(string kind, Rect rect, string text, Texture texture, Color tint) {
			drawn.Add(new Drawn { kind = kind, rect = rect, text = text, texture = texture, color = color * tint });
		}

		public static void Label(Rect position, string text, GUIStyle style) { Record("Label", position, text, null, style.normal.textColor); }

		public static void Box(Rect position, GUIContent content, GUIStyle style) { Record("Box", position, content.text, style.normal.background, Color.white); }

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode = ScaleMode.StretchToFill, bool alphaBlend = true) {
			Record("Texture", position, null, image, Color.white);
		}

		/// <summary>Returns text with what the host typed appended, while this field has the focus.</summary>
		public static string TextField(Rect position, string text, GUIStyle style) {
			if (nextControlName != null && nextControlName == focused && typed != null) {
				text += typed;
				typed = null;
			}
			nextControlName = null;
			Record("TextField", position, text, null, style.normal.textColor);
			return text;
		}

		public static void SetNextControlName(string name) { nextControlName = name; }

		public static void FocusControl(string name) { focused = name; }
	}

	/// <summary>The GUI record keeps rects as given, unrotated.</summary>
	public static class GUIUtility {
		public static void RotateAroundPivot(float angle, Vector2 pivot) { }
	}
}
