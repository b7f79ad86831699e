/*
 * Draws a solid rectangle in any colour by tinting a lazily created 1x1 white texture, then
 * restores the previous GUI colour.
 */
using UnityEngine;

public class GUIBox {
	static Texture2D texture;
	static GUIStyle style;
	public static void Draw(Rect r, Color c){
		Color gc = GUI.color;
		if(texture == null){
			texture = new Texture2D(1, 1);
			texture.SetPixel (0, 0, Color.white);
			texture.Apply ();
			style = new GUIStyle();
			style.normal.background = texture;
		}
		GUI.color = c;
		GUI.Box (r, GUIContent.none, style);
		GUI.color = gc;
	}
}
