// Stand-in for the Wwise sound engine (a device): nothing plays. PostEvent records each event posted, by id
// or by name, with its object, for the host and the tests to read; the bank loader reports its (absent) bank
// loaded at its first frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AkSoundEngine {
	public class Posted {
		public uint id;
		public string name;
		public GameObject gameObject;
	}

	/// <summary>Every event posted, in order.</summary>
	public static List<Posted> posted = new List<Posted>();

	public static uint PostEvent(uint id, GameObject gameObject) {
		posted.Add(new Posted { id = id, gameObject = gameObject });
		return (uint)posted.Count;
	}

	public static uint PostEvent(string name, GameObject gameObject) {
		posted.Add(new Posted { name = name, gameObject = gameObject });
		return (uint)posted.Count;
	}
}

/// <summary>Calls OnLoad once its bank counts as loaded: at its first frame.</summary>
public class AkMemBankLoader : MonoBehaviour {
	public Action OnLoad;
	bool loaded;

	void Update() {
		if (loaded) return;
		loaded = true;
		if (OnLoad != null) OnLoad();
	}
}
