/*
 * Awards loot when something dies. Go finds the first Entry whose Name matches type, credits its
 * dosh to the player with a floating label, then rolls each Drop and throws the spawned prefabs
 * outward. It uses the instance set in Awake and a Spawner on the object tagged Map for the wave
 * limit.
 */
using UnityEngine;
using System;

public class LootDropper : MonoBehaviour {
	[Serializable]
	public class Drop {
		public GameObject Prefab;
		public float Odds;
	}
	[Serializable]
	public class Entry {
		public string Name;
		public Drop[] Drops;
		public int Dosh;
		public int OneHitDosh;
		public int MaxWave;
		public bool OnlyOneDrop;
	}

	public Entry[] entries;
	public GameObject doshLabel;

	private static LootDropper instance;

	private Spawner spawner;

	public static void Go (Vector3 pos, float spawnRadius, string type, bool oneShot = false) {
		LootDropper script = instance;
		if (script == null || script.entries == null) return;
		
		foreach (Entry e in script.entries) {
			if (e.Name == type) {
				GameObject player = GameObject.FindGameObjectWithTag("Player");
				// Without a player-tagged object no dosh is paid, but drops still roll.
				if (player != null) {
					Player p = player.GetComponent<Player>();
					int dosh = oneShot ? e.OneHitDosh : e.Dosh;
					if (dosh > 0) {
						p.dosh += dosh;
						GameObject g = (GameObject)Instantiate(script.doshLabel, pos, Quaternion.identity);
						g.GetComponent<DoshLabel>().amount = dosh;
					}
				}
				
				if (e.Drops != null) {
					// A MaxWave of 0 means there is no wave limit.
					if (e.MaxWave == 0 || script.spawner.CurrentWave <= e.MaxWave) {
						foreach (Drop d in e.Drops) {
							// Each drop rolls on its own: Odds 0.25 succeeds about a quarter of
							// the time and 0 never does. With OnlyOneDrop the first success ends
							// the loop, so earlier drops take priority.
							if (UnityEngine.Random.Range(0.0f, 1.0f) < d.Odds) {
								// The upward y of 0.5 before normalizing tilts each throw up; the
								// prefab spawns spawnRadius out along it and moves at 15 units per
								// second.
								Vector3 dir = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), 0.5f, UnityEngine.Random.Range(-1.0f, 1.0f));
								dir.Normalize();
								GameObject g = (GameObject)Instantiate(d.Prefab, pos + dir * spawnRadius, Quaternion.Euler(0, 45, 0));
								if (g.GetComponent<Rigidbody>() != null) {
									g.GetComponent<Rigidbody>().velocity = dir * 15;
								}
								if (e.OnlyOneDrop) break;
							}
						}
					}
				}
				
				break;
			}
		}
	}

	void Awake () {
		instance = this;
		spawner = GameObject.FindGameObjectWithTag("Map").GetComponent<Spawner>();
	}
}
