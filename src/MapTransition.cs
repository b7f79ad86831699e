/*
 * Fades the screen in from black when a scene starts and out to black before loading another. Go
 * hands the map name to the instance set in Awake, so one must exist; the first request wins and
 * restarts timer at 0. OnGUI advances timer on repaints and draws the fade, then a Loading label
 * with the flame image once it is opaque. Update loads the scene when timer passes transitionTime
 * + 0.1 s.
 */
using UnityEngine;

public class MapTransition : MonoBehaviour {
	const float transitionTime = 1.0f;
	
	static MapTransition instance;
	
	string target;
	float timer;

	public GUISkin skin;
	public TextureProxy flame;

	public static void Go (string map) {
		instance.go(map);
	}

	void Awake () {
		instance = this;
	}

	void OnDestroy () {
		instance = null;
	}

	void go (string map) {
		// Later requests are ignored while a load is pending.
		if (target == null) {
			target = map;
			timer = 0;
		}
	}
	
	void Update () {
		if (target != null && timer > transitionTime + 0.1f) {
			Wwise.Event(AK.EVENTS.STOP_ALL, null);
			Application.LoadLevel(target);
		}
	}

	void OnGUI () {
		if (target == null) {
			if (timer < transitionTime) {
				GUI.depth = -10;
				GUI.skin = skin;
				// Unscaled time keeps the fade running while paused; the 0.05 s cap stops a long
				// first frame from skipping it. OnGUI runs once per GUI event, so only the repaint
				// advances the timer.
				if (Event.current.type == EventType.Repaint) {
					timer += Mathf.Min(0.05f, Time.unscaledDeltaTime);
				}
				// Alpha falls from 1 to 0 over transitionTime, so at a timer of 0.5 the overlay is
				// half transparent.
				GUIBox.Draw(new Rect(0, 0, Screen.width, Screen.height), new Color(0,0,0,1 - (timer / transitionTime)));
			}
		} else {
			GUI.depth = -10;
			GUI.skin = skin;
			if (Event.current.type == EventType.Repaint) {
				timer += Mathf.Min(0.05f, Time.unscaledDeltaTime);
			}
			// The fade to black restarts from clear even if the fade-in had not finished.
			GUIBox.Draw(new Rect(0, 0, Screen.width, Screen.height), new Color(0,0,0,timer / transitionTime));
			
			if (timer > transitionTime) {
				GUIStyle style = GUI.skin.GetStyle("Label");
				style.alignment = TextAnchor.UpperCenter;
				style.fontSize = (int)(48 * Init.retinaMultiplier);
				style.normal.textColor = Color.white;

				Texture t = flame.proxy;
				GUI.Label(new Rect(0, Screen.height * 0.5f - 48 * Init.retinaMultiplier - t.height, Screen.width, 48 * Init.retinaMultiplier), "Loading...", style);
				GUI.DrawTexture(new Rect((Screen.width - t.width) * 0.5f, (Screen.height - t.height) * 0.5f, t.width, t.height), t);
			}
		}
	}
}
