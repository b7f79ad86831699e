using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Plays Unity's part: registers the scenes, loads Init and runs frames of 1/60 s, turning commands into
/// touches and typed text, and prints the scenes loaded, the addresses opened and, on request, what is drawn.
/// Commands (X Y in GUI coordinates, origin top-left; F a finger number, 0 when left out):
///   tap X Y | down X Y [F] | move X Y [F] | up [F] | swipe X1 Y1 X2 Y2 | type TEXT | wait SECONDS | screen
/// </summary>
public class Host
{
	public const float Frame = 1f / 60;

	readonly TextWriter output;
	readonly SortedDictionary<int, Touch> fingers = new SortedDictionary<int, Touch>();
	int urlsPrinted, soundsPrinted;

	public Host(TextWriter output)
	{
		this.output = output;
	}

	/// <summary>Registers the scenes, points the player prefs at prefsPath (null: none kept) and loads Init.</summary>
	public void Start(string prefsPath)
	{
		// Prices show in the store's currency.
		CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
		PlayerPrefs.Path = prefsPath;
		Scenes.Register();
		Engine.LevelLoaded = name => output.WriteLine("scene " + name);
		Engine.LoadLevel("Init");
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count; i++) {
			Input.touches = fingers.Values.ToArray();
			Engine.Step(Frame);
			foreach (var id in fingers.Keys.ToList()) {
				var t = fingers[id];
				if (t.phase == TouchPhase.Ended) {
					fingers.Remove(id);
				} else {
					t.phase = TouchPhase.Stationary;
					fingers[id] = t;
				}
			}
			while (urlsPrinted < Application.openedURLs.Count) {
				output.WriteLine("url " + Application.openedURLs[urlsPrinted++]);
			}
		}
	}

	/// <summary>One frame with that finger; a lifted finger is gone the frame after, as on a device.</summary>
	void finger(int id, float x, float y, TouchPhase phase)
	{
		fingers[id] = new Touch { fingerId = id, phase = phase, position = new Vector2(x, UnityEngine.Screen.height - y) };
		Frames(phase == TouchPhase.Ended ? 2 : 1);
	}

	public void Command(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return;
		Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
		Func<int, int> fingerAt = i => words.Length > i ? int.Parse(words[i]) : 0;
		try {
			switch (words[0]) {
			case "tap":
				finger(0, number(1), number(2), TouchPhase.Began);
				finger(0, number(1), number(2), TouchPhase.Ended);
				break;
			case "down":
				finger(fingerAt(3), number(1), number(2), TouchPhase.Began);
				break;
			case "move":
				finger(fingerAt(3), number(1), number(2), TouchPhase.Moved);
				break;
			case "up":
				int id = fingerAt(1);
				if (fingers.ContainsKey(id)) {
					var t = fingers[id];
					finger(id, t.position.x, UnityEngine.Screen.height - t.position.y, TouchPhase.Ended);
				}
				break;
			case "swipe":
				// Down, four moves and up: lifted after 0.1 s.
				finger(0, number(1), number(2), TouchPhase.Began);
				for (int i = 1; i <= 4; i++) {
					finger(0, number(1) + (number(3) - number(1)) * i / 5, number(2) + (number(4) - number(2)) * i / 5, TouchPhase.Moved);
				}
				finger(0, number(3), number(4), TouchPhase.Ended);
				break;
			case "type":
				Engine.TypeLine(line.Trim().Substring(4).Trim());
				Frames(1);
				break;
			case "wait":
				Frames((int)Math.Round(number(1) / Frame));
				break;
			case "screen":
				output.Write(Screen());
				break;
			default:
				output.WriteLine("unknown command: " + line);
				break;
			}
		} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
			output.WriteLine("bad command: " + line);
		}
	}

	static string color(Color c)
	{
		return c.r == 1 && c.g == 1 && c.b == 1 && c.a == 1 ? "" : " " + c;
	}

	/// <summary>The scene, what the last frame drew, where the named objects with colliders are on screen, and the
	/// sounds posted since the last call.</summary>
	public string Screen()
	{
		var s = new System.Text.StringBuilder();
		s.AppendLine("scene " + Application.loadedLevelName);
		foreach (var d in GUI.drawn) {
			if (d.kind == "Label" || d.kind == "TextField") {
				s.AppendFormat("{0} \"{1}\" at {2}{3}\n", d.kind.ToLower(), d.text.Replace("\n", "\\n"), d.rect, color(d.color));
			} else if (d.kind == "Texture") {
				s.AppendFormat("texture {0} at {1}{2}\n", d.texture == null ? "none" : d.texture.name, d.rect, color(d.color));
			}
		}
		var camera = Camera.main;
		if (camera != null) {
			foreach (var c in UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.transform.parent == null).Select(c => c.gameObject).Distinct()) {
				var p = camera.WorldToScreenPoint(c.transform.position);
				if (p.z > 0 && p.x >= 0 && p.x <= UnityEngine.Screen.width && p.y >= 0 && p.y <= UnityEngine.Screen.height) {
					s.AppendFormat("object {0} at ({1:0}, {2:0})\n", c.name, p.x, UnityEngine.Screen.height - p.y);
				}
			}
		}
		var names = typeof(AK.EVENTS).GetFields(BindingFlags.Public | BindingFlags.Static).ToDictionary(f => (uint)f.GetValue(null), f => f.Name);
		var sounds = AkSoundEngine.posted.Skip(soundsPrinted).Select(p => p.name ?? (names.ContainsKey(p.id) ? names[p.id] : p.id.ToString())).ToList();
		soundsPrinted = AkSoundEngine.posted.Count;
		if (sounds.Count > 0) s.AppendLine("sounds " + string.Join(", ", sounds));
		return s.ToString();
	}
}
