/*
 * A debug-only cheat console. Touching the on-screen Cheat label opens a text field and freezes
 * time, and a second touch or Return runs the typed text through Go. Two-word commands jump
 * spawner waves, force or complete quests, level up, or add dosh. Other text resets quests, raises
 * a bronze purchase event, or spawns a prefab by name.
 */
using UnityEngine;
using System.Linq;
using System;
using Soomla.Store;

public class CheatConsole : MonoBehaviour {
	[Serializable]
	public class Spawn {
		public string Name;
		public GameObject Prefab;
	}
	public Spawn[] spawns;

	InputProxy input = new InputProxy();

	public static bool Unlocked;

	public GUISkin skin;
	string cmd = string.Empty;
	bool open;

	float previousTimeScale;

	void Awake(){
		// Outside debug builds the component is disabled, so Update and OnGUI never run and the
		// console cannot appear.
		enabled = Debug.isDebugBuild;
	}

	Rect buttonRect {
		get {
			return new Rect(Screen.width - 64*Init.retinaMultiplier, Screen.height * 0.7f, 44*Init.retinaMultiplier, 20*Init.retinaMultiplier);
		}
	}

	Rect textFieldRect {
		get {
			return new Rect(Screen.width - 344*Init.retinaMultiplier, Screen.height * 0.7f, 220*Init.retinaMultiplier, 20*Init.retinaMultiplier);
		}
	}

	public void Go(string c){
		// Closing first restores the time scale saved by Open, so every command runs with time
		// flowing again.
		Close();

		string[] words = c.Split (new char[]{' '});
		if(words.Length == 2){
			if(words[0] == "wave"){
				int n;
				if(int.TryParse(words[1], out n)){
					Spawner s = GameObject.FindGameObjectWithTag("Map").GetComponent<Spawner>();
					s.enabled = true;
					s.GoTo(n);
				}
				return;
			}else if(words[0] == "quest"){
				Quests.CheatForce(words[1]);
				return;
			}else if(words[0] == "complete"){
				Quests.CheatComplete(words[1]);
				return;
			}else if(words[0] == "level"){
				int n;
				if(int.TryParse(words[1], out n)){
					Quests.CheatLevelUp(n);
				}
				return;
			}else if(words[0] == "dosh"){
				int n;
				if(int.TryParse(words[1], out n)){
					Player p = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
					p.dosh += n;
				}
				return;
			}
		}else if(c == "resetquests"){
			Quests.Reset ();
			return;
		}else if(c == "unlock"){
			Unlocked = true;
			StoreEvents.OnMarketPurchase(ShineAssets.BRONZE, null, null, null);
			return;
		}


		GameObject prefab = null;
		foreach(Spawn spawn in spawns){
			// Names match the whole command case-insensitively, and the first match wins.
			if(spawn.Name.ToLower() == c.ToLower()){
				prefab = spawn.Prefab;
				break;
			}
		}
		if(prefab != null){
			RaycastHit hit;
			// Screen y starts at the bottom, so the ray passes the horizontal centre at three
			// quarters of the height. The prefab lands 3 units above the hit point, and nothing
			// spawns on a miss.
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width, Screen.height) * 0.5f + new Vector3(0, Screen.height * 0.25f, 0));
			if(Physics.Raycast (ray, out hit, float.MaxValue)){
				Instantiate (prefab, hit.point + new Vector3(0, 3, 0), Quaternion.identity);
			}
		}
	}

	public void Open(){
		cmd = string.Empty;
		open = true;

		previousTimeScale = Time.timeScale;
		Time.timeScale = 0;
	}

	public void Close(){
		cmd = string.Empty;
		open = false;

		Time.timeScale = previousTimeScale;
	}

	void Update(){
		var x = GlobalInputProxy.UnclaimedNew.FirstOrDefault ();
		// Only the first unclaimed touch that began this frame is tested, with 20 units of padding
		// around the label.
		if(x != null && InputProxy.RectCheck(x, buttonRect, 20)){
			input.Claim (x);
			if(open){
				Go (cmd);
			}else{
				Open ();
			}
		}
	}

	void OnGUI(){
		GUI.skin = skin;
		GUIStyle style = GUI.skin.GetStyle("Label");
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = (int)(14*Init.retinaMultiplier);
		style.normal.textColor = Color.white;

		GUI.Label (buttonRect, "Cheat", style);
		if(open){
			GUI.SetNextControlName("ConsoleText");
			cmd = GUI.TextField(textFieldRect, cmd, GUI.skin.GetStyle("TextField"));
			GUI.FocusControl("ConsoleText");
			if(Event.current.keyCode == KeyCode.Return){
				Go(cmd);
			}
		}
	}
}
