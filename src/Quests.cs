/*
 * Tracks quest progress, keeps a fixed number of quests active, and raises the player's level
 * after enough completions, storing all of it as base64 JSON in PlayerPrefs under "quests". Game
 * code reports events through the static Add and Set, which forward to the single live instance;
 * set updates matching active quests, shows labels at milestones, retires finished quests, refills
 * the free slots, checks the level threshold and saves. Progress lives in static fields, so it
 * outlives any one instance and is loaded only by the first Awake, while labels and descriptions
 * belong to each instance. The static wrappers need an instance that has run Awake.
 */
using System.Collections.Generic;
using SimpleJSON;
using System.Linq;
using UnityEngine;
using System;

public class Quests : MonoBehaviour {
	/// <summary>
	/// add true means count is an increment; false means count is the new absolute value.
	/// </summary>
	public delegate void QuestHandler(string name, int count, string type, bool add);

	[Serializable]
	public class Config {
		public string name;
		public string type;
		public int count = 1;
		public int interval = 1;
		public int minWave = 1;
		/// <summary>
		/// Joins name, type, count and minWave, e.g. "kill", "Harvester", 10, 1 gives
		/// "kill_Harvesterx10@1"; a null type adds nothing, giving "roll_x10@1". This string
		/// indexes configHash, counts and activeQuests.
		/// </summary>
		public string key {get {return name + "_" + type + "x" + count + "@" + minWave;}}
	}

	[Serializable]
	public class Description {
		public string name;
		public string description;
	}

	/// <summary>
	/// fillActive keeps this many quests active when enough unfinished ones remain.
	/// </summary>
	private const int simultaneousQuestCount = 2;
	public const string Multikill = "multikill";
	public const string NearDeath = "neardeath";
	public const string Kill = "kill";
	public const string WeaponKill = "weaponkill";
	public const string KillInARow = "killinarow";
	public const string Melee = "melee";
	public const string Reload = "reload";
	public const string Roll = "roll";
	public const string MeleeOnly = "meleeonly";
	public const string NoMelee = "nomelee";
	public const string MeleeCombo = "meleecombo";
	public const string EmptyMag = "emptymag";
	public const string ShotgunInterrupt = "shotguninterrupt";
	public const string OneWeapon = "oneweapon";
	public const string HunterVulnerable = "huntervulnerable";
	public const string HunterBeforeSummon = "hunterbeforesummon";
	public const string AttackTiming = "attacktiming";
	public const string SurviveTo = "surviveto";
	public const string WeaponPickup = "weaponpickup";
	public const string TotalWaves = "totalwaves";
	public const string MultipleWeapons = "multipleweapons";
	public const string NoAmmo = "noammo";
	public const string PhantomKill = "phantomkill";
	public const string Dosh = "dosh";
	const float levelFlashTime = 6;

	public static event QuestHandler OnProgress;

	private static Quests instance;
	/// <summary>
	/// Free-form runtime values, cleared by StorageClear and reset; save does not write them.
	/// </summary>
	private static Dictionary<string, object> storage = new Dictionary<string, object>();

	/// <summary>
	/// The stored level is zero-based, e.g. stored 2 reads as Level 3.
	/// </summary>
	public static int Level {get {return level == null ? 1 : level.AsInt + 1;}}

	/// <summary>
	/// Instance is null before the first Awake and after OnDestroy, so calls outside that window
	/// fail.
	/// </summary>
	public static void Add(string name, int count = 1, string type = null) {
		instance.set(name, count, type, true);
	}

	public static void Set(string name, int count = 1, string type = null) {
		instance.set(name, count, type, false);
	}

	public static void CheatComplete(string name) {
		instance.cheatComplete(name);
	}

	public static void CheatLevelUp(int level) {
		instance.cheatLevelUp(level);
	}

	public static void Reset() {
		instance.reset();
	}

	public static void CheatForce(string name) {
		instance.cheatForce(name);
	}

	public static void ShowActivatedOnThisWave() {
		instance.showActivatedOnThisWave();
	}

	public static void ShowActive() {
		instance.showActive();
	}

	public static void StorageClear() {
		storage.Clear();
	}

	public static IEnumerable<QuestLabel> GetActiveLabels() {
		return instance.getActiveLabels();
	}
 
	public static void StorageSet(string name, object value) {
		storage[name] = value;
	}

	public static object StorageGet(string name) {
		object ret;
		if (storage.TryGetValue(name, out ret))
			return ret;
		else
			return null;
	}

	/// <summary>
	/// Returns 0 when nothing is stored for the key.
	/// </summary>
	public static int GetCount(string key) {
		var countData = counts[key];
		if (countData != null)
			return countData.AsInt;
		else
			return 0;
	}

	public Description[] descriptions;
	private List<QuestLabel> labels = new List<QuestLabel>();
	/// <summary>
	/// Order matters: each refill takes the first entries that are neither active nor finished, so
	/// this list is the sequence in which quests are offered. Unset fields keep count 1, interval 1
	/// and minWave 1.
	/// </summary>
	private static Config[] configs = new Config[] {
		new Config() {name = "kill", count = 10, type = "Harvester", interval = 5 },
		new Config() {name = "roll", count = 10, interval = 5},
		new Config() {name = "attacktiming", count = 5, type = "Harvester"},
		new Config() {name = "reload", count= 5, type = "Pistol"},
		new Config() {name = "neardeath", count = 3},
		new Config() {name = "weaponkill", count = 20, type = "Pistol"},
		new Config() {name = "melee", count = 20, type = "Harvester", interval = 5},
		new Config() {name = "noammo", count= 3, type = "Pistol"},
		new Config() {name = "dosh", count = 200, interval = 100},
		new Config() {name = "weaponkill", count= 25, type = "Shotgun"},
		new Config() {name = "surviveto", minWave = 5},
		new Config() {name = "weaponpickup", count = 5},
		new Config() {name = "kill", count= 5, type = "Hunter"},
		new Config() {name = "meleecombo", count = 2},
		new Config() {name = "totalwaves", count= 10},
		new Config() {name = "emptymag", count = 3, type = "Pistol", minWave = 2},
		new Config() {name = "shotguninterrupt", count= 2},
		new Config() {name = "huntervulnerable", count = 3},
		new Config() {name = "meleeonly", minWave = 2},
		new Config() {name = "kill", count= 10, type = "Frost Hound"},
		new Config() {name = "noammo", count = 3, type = "Shotgun"},
		new Config() {name = "multipleweapons", count = 2},
		new Config() {name = "dosh", count = 300, interval = 100},
		new Config() {name = "attacktiming", count= 5, type = "Frost Hound"},
		new Config() {name = "reload", count = 10, type = "Shotgun"},
		new Config() {name = "hunterbeforesummon", count= 3},
		new Config() {name = "nomelee", minWave = 3},
		new Config() {name = "surviveto", minWave = 7},
		new Config() {name = "kill", count = 3, type = "Frost Giant"},
		new Config() {name = "emptymag", count = 3, type = "Shotgun"},
		new Config() {name = "meleecombo", count = 3},
		new Config() {name = "killinarow", count = 2, type = "Frost Hound"},
		new Config() {name = "oneweapon", minWave = 5},
		new Config() {name = "multikill", count= 3},
		new Config() {name = "huntervulnerable", count = 5},
		new Config() {name = "weaponkill", count = 10, type = "Phantom"},
		new Config() {name = "meleeonly", minWave = 3},
		new Config() {name = "weaponkill", count = 15, type = "Sniper"},
		new Config() {name = "dosh", count = 400, interval = 100},
		new Config() {name = "melee", count = 10, type = "Frost Hound"},
		new Config() {name = "noammo", count = 3, type = "SMG"},
		new Config() {name = "kill", count= 10, type = "Phantom", interval = 5},
		new Config() {name = "multipleweapons", count = 4},
		new Config() {name = "weaponkill", count = 20, type = "Turret"},
		new Config() {name = "emptymag", count = 2, type = "Sniper"},
		new Config() {name = "surviveto", minWave = 10},
		new Config() {name = "killinarow", count = 2, type = "Hunter"},
		new Config() {name = "meleecombo", count = 4},
		new Config() {name = "neardeath", count = 3, minWave = 4},
		new Config() {name = "totalwaves", count = 20},
		new Config() {name = "multikill", count = 6},
		new Config() {name = "weaponkill", count = 40, type = "SMG"},
		new Config() {name = "nomelee", minWave = 5},
		new Config() {name = "phantomkill", count = 3},
		new Config() {name = "melee", count = 2, type = "Hunter"},
		new Config() {name = "shotguninterrupt", count = 3},
		new Config() {name = "noammo", count = 3, type = "Sniper"},
		new Config() {name = "oneweapon", minWave = 7},
		new Config() {name = "kill", count = 5, type = "Frost Giant"},
		new Config() {name = "totalwaves", count = 30},
		new Config() {name = "weaponkill", count = 10, type = "Flame Energy"},
		new Config() {name = "weaponpickup", count = 10},
		new Config() {name = "emptymag", count = 2, type = "SMG"},
		new Config() {name = "dosh", count = 500, interval = 100},
		new Config() {name = "reload", count= 10, type = "Sniper"},
		new Config() {name = "weaponkill", count = 50, type = "Pistol"},
		new Config() {name = "meleeonly", minWave = 5},
		new Config() {name = "surviveto", minWave = 13},
		new Config() {name = "hunterbeforesummon", count= 5},
		new Config() {name = "multikill", count = 8},
		new Config() {name = "neardeath", count= 3, minWave = 7},
		new Config() {name = "kill", count = 100, type = "Harvester", interval = 10},
		new Config() {name = "oneweapon", minWave = 7},
		new Config() {name = "killinarow", count= 3, type = "Phantom"},
		new Config() {name = "reload", count = 10, type = "SMG"},
		new Config() {name = "weaponkill", count= 30, type = "Turret"}
	};
	private Dictionary<string, string> descriptionHash = new Dictionary<string, string>();
	private float levelFlashTimer;
	private Spawner spawner;
	public GUISkin skin;
	private static Dictionary<string, Config> configHash;

	private static JSONClass counts;
	private static JSONArray activeQuests;
	private static JSONData level;
	private static JSONData currentLevelQuestsCompleted;
	/// <summary>
	/// Integer division: stored levels 0–3 need 3 completions, 4–7 need 4.
	/// </summary>
	public static int CurrentLevelQuestsThreshold { get {
		return 3 + level.AsInt / 4;
	}}
	public static int CurrentLevelQuestsCompleted { get {
		return currentLevelQuestsCompleted.AsInt;
	}}

	private void Awake() {
		GameObject map = GameObject.FindGameObjectWithTag("Map");
		if (map != null)
			spawner = map.GetComponent<Spawner>();
		instance = this;
		// counts is null only before the first Awake, so later instances reuse the loaded static
		// state but still build their own descriptionHash.
		if (counts == null) {
			configHash = new Dictionary<string, Config>();
			foreach (var config in configs) {
				configHash[config.key] = config;
			}
			var loadString = PlayerPrefs.GetString("quests");
			try {
				var json = JSONNode.LoadFromBase64(loadString);
				counts = json["counts"].AsObject;
				activeQuests = json["active"].AsArray;
				// Walks backwards so Remove(i) never shifts an unvisited entry; drops saved keys
				// that no longer match any config.
				for (var i = activeQuests.Count - 1; i >= 0; i--) {
					var key = activeQuests[i] as JSONData;
					if (key == null || !configHash.ContainsKey(key)) {
						activeQuests.Remove(i);
					}
				}
				level = (JSONData)json["level"];
				currentLevelQuestsCompleted = (JSONData)json["currentLevelQuestsCompleted"];
				// A missing level or counter, or any decode failure, lands in the catch, which
				// starts fresh progress.
				if (level == null || currentLevelQuestsCompleted == null)
						throw new NullReferenceException();
			} catch (Exception) {
				counts = new JSONClass();
				activeQuests = new JSONArray();
				level = new JSONData(0);
				currentLevelQuestsCompleted = new JSONData(0);
			}
		}
		foreach (var description in descriptions) {
			descriptionHash[description.name] = description.description;
		}
		// Every config name needs a description, or Awake throws naming the quest.
		foreach (var config in configHash.Values) {
			if (!descriptionHash.ContainsKey(config.name))
				throw new Exception(string.Format("Missing quest description for '{0}'",config.name));
		}
		descriptions = null;
		// Fills empty slots without popping up labels.
		fillActive(false);
	}

	private static void save() {
		var json = new JSONClass();
		json.Add("counts", counts);
		json.Add("active", activeQuests);
		json.Add("level", level);
		json.Add("currentLevelQuestsCompleted", currentLevelQuestsCompleted);
		PlayerPrefs.SetString("quests", json.SaveToBase64());
	}

	private float easeExponentialOut(float x) {
		return -Mathf.Pow(2f, -10f * x) + 1f;
	}

	private void OnGUI() {
		// Draws nothing while deltaTime is 0, e.g. when the time scale is 0.
		if (Time.deltaTime == 0)
			return;
		GUI.skin = skin;
		for (var i = 0; i < labels.Count; i++) {
			var label = labels[i];
			label.Draw(i);
		}
		if (levelFlashTimer > 0) {
			var labelStyle = GUI.skin.GetStyle("Label");
			labelStyle.alignment = TextAnchor.UpperCenter;
			labelStyle.fontSize = (int)(48 * Init.retinaMultiplier);
			labelStyle.normal.textColor = new Color(1, 0, 0);
			float yOff = 0;
			// t runs from 0 to 1 over the flash: the first tenth slides the text down from above
			// with an exponential ease, e.g. t = 0.05 leaves yOff ≈ −0.4 × height × 0.031; the
			// last tenth fades it out.
			var t = 1 - levelFlashTimer / levelFlashTime;
			if (t < 0.1f) {
				yOff = Screen.height * -0.4f * (1 - easeExponentialOut(t / 0.1f));
			} else if (t > 0.9f) {
				labelStyle.normal.textColor = new Color(1, 0, 0, 1 - (t - 0.9f) / 0.1f);
			}
			GUI.Label(new Rect(0, Screen.height * 0.3f + yOff, Screen.width, 48 * Init.retinaMultiplier), "Level " + Level + " reached!", labelStyle);
		}
	}

	private void Update() {
		if (levelFlashTimer > 0)
			levelFlashTimer -= Time.deltaTime;
		// Walks backwards so RemoveAt does not skip labels.
		for (var i = labels.Count - 1; i >= 0; i--) {
			var label = labels[i];
			label.Update(Time.deltaTime);
			if (!label.active)
				labels.RemoveAt(i);
		}
	}

	private void set(string name, int count, string type, bool add) {
		// Listeners hear every report, even when no active quest matches.
		if (OnProgress != null)
			OnProgress(name, count, type, add);

		var show = false;
		foreach (JSONData questPair in activeQuests) {
			var config = configHash[questPair];
			if (config.name == name) {
				// An untyped config matches any type; a typed one needs an exact match.
				if ((config.type == type) || string.IsNullOrEmpty(config.type)) {
					// Progress before the quest's minWave is ignored; this relies on spawner being
					// set.
					if (spawner.CurrentWave >= config.minWave) {
						var quest = counts[questPair];
						if (quest == null) {
							var data = new JSONData(0);
							counts[questPair] = data;
							quest = data;
						}
						var value = quest.AsInt;
						// Add builds on the stored value, Set replaces it, and both are capped at
						// the target, e.g. dosh target 200 at 150 plus 80 gives 200.
						quest.AsInt = Math.Min((add ? value : 0) + count, config.count);
						if (quest.AsInt != value) {
							// A label appears only when the value changed and reaches the target
							// or a multiple of interval, e.g. kill 10 with interval 5 shows at 5
							// and 10.
							if (quest.AsInt == config.count || config.interval == 1 || (quest.AsInt % config.interval) == 0) {
								this.show(new string[] { questPair });
								show = true;
							}
						}
					}
				}
			}
		}
		// Reaching a target always sets show, so no completion is missed while other progress
		// skips this work and the save.
		if (show) {
			// Walks backwards so Remove(i) is safe; each finished quest plays a sound, counts
			// toward the level and refreshes its label.
			for (var i = activeQuests.Count - 1; i >= 0; i--) {
				var key = activeQuests[i];
				int currentCount = 0;
				var countValue = counts [key];
				if (countValue != null)
					currentCount = countValue.AsInt;
				var config = configHash[key];
				if (currentCount >= config.count) {
					Wwise.Event(AK.EVENTS.PLAY_MISSIONCOMPLETE, gameObject);
					activeQuests.Remove(i);
					currentLevelQuestsCompleted.AsInt++;
					this.show(new string[] { key });
				}
			}
			// Refills the freed slots before checking the level.
			fillActive(true);
			// The threshold uses the level before the increment, and the counter restarts at 0,
			// e.g. at stored level 0 the third completion gives stored level 1 with 0 completed.
			if (CurrentLevelQuestsCompleted >= CurrentLevelQuestsThreshold) {
				currentLevelQuestsCompleted.AsInt = 0;
				level.AsInt++;
				showLevel();
			}
			save();
		}
	}

	/// <summary>
	/// Refreshes an existing label with the same key, otherwise adds a new animated one.
	/// </summary>
	private void show(IEnumerable<string> keys) {
		foreach (var key in keys) {
			var found = false;
			foreach (var label in labels) {
				if (label.Key == key) {
					label.Refresh();
					found = true;
					break;
				}
			}
			if (!found) {
				var config = configHash[key];
				labels.Add(new QuestLabel(config, descriptionHash[config.name], spawner, true));
			}
		}
	}

	private void showLevel() {
		Wwise.Event(AK.EVENTS.PLAY_LVLUP, gameObject);
		levelFlashTimer = levelFlashTime;
	}

	/// <summary>
	/// Lazily yields non-animated labels that are never added to labels.
	/// </summary>
	private IEnumerable<QuestLabel> getLabels(IEnumerable<string> keys) {
		foreach (var key in keys) {
			var config = configHash[key];
			yield return new QuestLabel(config, descriptionHash[config.name], spawner);
		}
	}

	private void showActive() {
		labels.Clear();
		show(activeQuests.Childs.Select(x=>x.Value));
	}

	private IEnumerable<QuestLabel> getActiveLabels() {
		// Filling here also pops up animated labels for quests added now; the result is not saved.
		fillActive(true);
		return getLabels(activeQuests.Childs.Select(x => x.Value));
	}

	/// <summary>
	/// Shows only quests whose minWave equals the current wave.
	/// </summary>
	private void showActivatedOnThisWave() {
		var keys = new List<string>();
		foreach (JSONData questPair in activeQuests) {
			var config = configHash[questPair];
			if (config.minWave == spawner.CurrentWave)
				keys.Add(questPair);
		}
		if (keys.Count > 0)
			show(keys);
	}

	/// <summary>
	/// level is one-based like Level, e.g. 3 stores 2.
	/// </summary>
	private void cheatLevelUp(int level) {
		currentLevelQuestsCompleted.AsInt = 0;
		Quests.level.AsInt = level - 1;
		showLevel();
		save();
	}

	/// <summary>
	/// Sets the first matching active quest to its full target, so completion runs through the
	/// normal set path.
	/// </summary>
	private void cheatComplete(string name) {
		foreach (JSONData questPair in activeQuests) {
			var config = configHash[questPair];
			if (config.name == name) {
				Set(name, config.count, config.type);
				break;
			}
		}
	}

	/// <summary>
	/// When both slots are full, the last active quest is dropped, then the first config with this
	/// name in configHash order is added with its count reset to 0.
	/// </summary>
	private void cheatForce(string name) {
		if (activeQuests.Count == simultaneousQuestCount)
			activeQuests.Remove(simultaneousQuestCount - 1);
		foreach (var config in configHash.Values) {
			if (config.name == name) {
				activeQuests.Add(config.key);
				counts[config.key] = new JSONData(0);
				show(new string[]{ config.key });
				save();
				break;
			}
		}
	}

	/// <summary>
	/// Does not save; the cleared state reaches PlayerPrefs at the next save.
	/// </summary>
	private void reset() {
		counts = new JSONClass();
		activeQuests = new JSONArray();
		level = new JSONData(0);
		currentLevelQuestsCompleted = new JSONData(0);
		storage.Clear();
		labels.Clear();
		fillActive(true);
	}

	/// <summary>
	/// Takes the first config that is not active and whose count is below its target; when none
	/// remain the loop stops early, leaving fewer active quests.
	/// </summary>
	private void fillActive(bool show = true) {
		if (activeQuests.Count < simultaneousQuestCount) {
			var added = new List<string>();
			while (activeQuests.Count < simultaneousQuestCount) {
				Config selectedConfig = null;
				foreach (var config in configs) {
					if (activeQuests.Childs.FirstOrDefault(x=>x.Value == config.key) == null) {
						int count = 0;
						var countValue = counts[config.key];
						if (countValue != null)
							count = countValue.AsInt;
						if (count < config.count) {
							selectedConfig = config;
							break;
						}
					}
				}
				if (selectedConfig == null)
					break;
				activeQuests.Add(selectedConfig.key);
				added.Add(selectedConfig.key);
			}
			if (show)
				this.show(added);
		}
	}

	void OnDestroy() {
		// Only the instance link is cleared; static progress stays loaded.
		instance = null;
	}
}
