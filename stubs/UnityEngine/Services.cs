// Stand-in for the Unity engine (part): time, screen, application, debug log, player prefs and touch input.
// The host sets the screen, the touches and the prefs file; Engine.Step advances the time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class Time {
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
	}

	public static class Screen {
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; }
	}

	public static class Application {
		public static string loadedLevelName { get; internal set; }

		/// <summary>Every address opened, for the host to print.</summary>
		public static List<string> openedURLs = new List<string>();

		/// <summary>Loads at the start of the next frame.</summary>
		public static void LoadLevel(string name) { Engine.pendingLoad = name; }

		public static void OpenURL(string url) { openedURLs.Add(url); }
	}

	public static class Debug {
		/// <summary>False, as in a release player; only a test's own call sets it.</summary>
		public static bool isDebugBuild { get; internal set; }

		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		/// <summary>Unity logs what a script throws and goes on; so does the engine stand-in.</summary>
		public static void LogException(Exception e) { Console.Error.WriteLine(e); }
	}

	/// <summary>A dictionary kept in the file that Path names (none: kept in memory only).</summary>
	public static class PlayerPrefs {
		static string path;
		static Dictionary<string, string> values = new Dictionary<string, string>();

		public static string Path {
			get { return path; }
			set {
				path = value;
				values = new Dictionary<string, string>();
				try {
					if (File.Exists(path)) values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
				} catch (Exception e) {
					Debug.LogError("Player prefs unreadable, starting empty: " + e.Message);
				}
			}
		}

		public static string GetString(string key) {
			string v;
			return values.TryGetValue(key, out v) ? v : "";
		}

		public static void SetString(string key, string value) {
			values[key] = value;
			if (path != null) File.WriteAllText(path, JsonSerializer.Serialize(values));
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>The touches of this frame, as the host sets them (screen pixels, origin bottom-left).</summary>
	public static class Input {
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static Vector3 mousePosition { get { return touches.Length > 0 ? (Vector3)touches[0].position : Vector3.zero; } }
		public static bool multiTouchEnabled { get; set; }
	}

	public enum KeyCode { None, Return }

	public enum EventType { Repaint }

	public class Event {
		public static Event current = new Event();

		public KeyCode keyCode;
		/// <summary>The engine stand-in calls OnGUI once a frame, as the repaint pass.</summary>
		public EventType type = EventType.Repaint;
	}
}
