/*
 * A floating red money label. It draws the amount at its world position projected to the screen,
 * fades out over two seconds, then destroys itself.
 */
using UnityEngine;

public class DoshLabel : MonoBehaviour {
	public int amount;
	private const float lifetime = 2;
	private float timer;

	public GUISkin skin;

	void Update(){
		timer += Time.deltaTime;
		if(timer > lifetime){
			Destroy(gameObject);
		}
	}

	void OnGUI(){
		GUI.skin = skin;
		GUIStyle style = GUI.skin.GetStyle("Label");
		style.alignment = TextAnchor.LowerRight;
		style.fontSize = (int)(24*Init.retinaMultiplier);
		style.normal.textColor = Color.white;

		GUI.color = new Color(1, 0, 0, 1 - (timer / lifetime));
		Vector2 screenPos = Camera.main.WorldToScreenPoint (transform.position);
		float width = 100 * Init.retinaMultiplier;
		float height = 40 * Init.retinaMultiplier;
		string s = string.Format("· {0}", amount);
		// GUI y runs downward, so the projected y is flipped, and the label sits one and a half
		// heights above the point.
		GUI.Label(new Rect(screenPos.x - width * 0.5f, Screen.height - (screenPos.y + height*1.5f), width, height), s, style);
	}
}
