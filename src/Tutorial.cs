/*
 * Shows three hint labels and a "Got it" button. A new unclaimed touch near the button calls Go,
 * which loads NextLevel or falls back to the Menu scene.
 */
using UnityEngine;
using System.Linq;

public class Tutorial : MonoBehaviour {
	
	const string swipeMsg = "Swipe toward enemies to melee attack.";
	const string batteryMsg = "Buy Flame Energy to power turrets for two minutes.";
	const string fireModeMsg = "Tap to move and shoot. Hold fire mode button to disable movement.";

	/// <summary>
	/// Static, so the value set before loading this scene stays readable here; null means go to
	/// Menu.
	/// </summary>
	public static string NextLevel;

	public GUISkin skin;

	public void Go () {
		Wwise.Event( AK.EVENTS.PLAY_UI_CLICK, gameObject );

		if ( NextLevel == null ) {
			MapTransition.Go( "Menu" );
		}
		else {
			MapTransition.Go( NextLevel );
		}
	}

	Rect button {
		get {
			// A 160×60 box centred horizontally with its top at 80% of the screen height. Update
			// and OnGUI both use it, so the touch area matches the drawn label.
			return new Rect( Screen.width * 0.5f - 80, Screen.height * 0.8f, 160, 60 );
		}
	}

	void Update () {
		var touch = GlobalInputProxy.UnclaimedNew.FirstOrDefault();
		// Only the first new unclaimed touch is tested, with a margin argument of 50 passed to
		// RectCheck.
		if ( touch != null && InputProxy.RectCheck( touch, button, 50 ) ) {
			Go();
		}
	}

	void OnGUI () {
		GUI.skin = skin;
		var style = GUI.skin.GetStyle( "Label" );

		style.alignment = TextAnchor.MiddleLeft;
		style.fontSize = Screen.height < 700 ? 18 : 32;
		style.normal.textColor = new Color( 1, 1, 1, 0.5f );

		// On screens shorter than 700 pixels, the labels move up by 10% of the screen height and
		// use the smaller font.
		float offset = Screen.height < 700 ? -0.1f : 0;

		GUI.Label( new Rect( Screen.width * 0.5f, Screen.height * ( 0.15f + offset ), 350, 160 ), swipeMsg, style );
		GUI.Label( new Rect( Screen.width * 0.5f, Screen.height * ( 0.35f + offset ), 350, 160 ), batteryMsg, style );
		GUI.Label( new Rect( Screen.width * 0.5f, Screen.height * ( 0.55f + offset ), 350, 160 ), fireModeMsg, style );

		style.alignment = TextAnchor.MiddleCenter;
		style.fontSize = 48;
		style.normal.textColor = Color.white;

		GUI.Label( button, "Got it", style );
	}

}
