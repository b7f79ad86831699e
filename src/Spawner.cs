/*
 * Runs the wave loop. Start collects the Respawn-tagged spawn points and calls GoTo(1). GoTo
 * resets the per-wave quest flags, destroys any living enemies, restarts the timer and dims the
 * light. Update then uses the shared timer to play the wave-start cues, spawn each entry on
 * schedule and move to the next wave once the field is clear. After the last wave, the one-second
 * cue reports a win instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Spawner : MonoBehaviour {

	public Wave[] waves;
	public GUISkin skin;

	public Light light;
	/// <summary>
	/// Captured in Start so that each wave dims relative to the starting brightness, not the
	/// already dimmed value.
	/// </summary>
	float originalLightIntensity;

	List<SpawnPoint> points = new List<SpawnPoint>();

	int waveIndex;

	float timer;

	bool playedMusic;

	[System.Serializable]
	public class Entry {
		
		public GameObject Prefab;
		public int Count = 5;

		public float Delay = 5;
		public float Interval;

		public bool SpawnTogether = true;
		
		[HideInInspector]
		public int Spawned;
		[HideInInspector]
		public SpawnPoint SpawnPoint;

		public bool Music;
		public float MusicDelay;
		
	}

	[System.Serializable]
	public class Wave {

		public Entry[] Entries;

	}

	public int CurrentWave {
		get {
			// One-based: waveIndex 0 is wave 1.
			return waveIndex + 1;
		}
	}

	void Start () {
		originalLightIntensity = light.intensity;

		Wwise.Event( AK.EVENTS.PLAY_MUS_AMBIENT, gameObject );

		// Every spawn picks an index from this list, so at least one SpawnPoint must exist or the
		// indexing fails.
		foreach ( var s in GameObject.FindGameObjectsWithTag( "Respawn" ) ) {
			var p = s.GetComponent<SpawnPoint>();
			
			if ( p != null ) {
				points.Add( p );
			}
		}

		GoTo( 1 );
	}

	public void GoTo ( int wave ) {
		// A flag still at 1 when the wave changes marks its quest as met. The store is then
		// cleared and every flag re-armed to 1 for the next wave.
		if ( Quests.StorageGet( "oneweapon" ) as int? == 1 ) {
			Quests.Set( "oneweapon", 1 );
		}
		if ( Quests.StorageGet( "meleeonly" ) as int? == 1 ) {
			Quests.Set( "meleeonly", 1 );
		}
		if ( Quests.StorageGet( "nomelee" ) as int? == 1 ) {
			Quests.Set( "nomelee", 1 );
		}
		Quests.StorageClear();
		
		Quests.Set( "multipleweapons", 0 );

		var player = GameObject.FindGameObjectWithTag( "Player" );
		if ( player != null ) {
			var wep = player.GetComponent<Player>().weapon;
			if ( wep != null ) {
				wep.CountPickup();
			}
		}
		
		Quests.StorageSet( "oneweapon", 1 );
		Quests.StorageSet( "meleeonly", 1 );
		Quests.StorageSet( "nomelee", 1 );
		
		Quests.Add( "totalwaves", 1 );

		while ( EnemyHealth.Enemies.Count > 0 ) {
			DestroyImmediate( EnemyHealth.Enemies[ 0 ].transform.root.gameObject );
		}

		timer = 0;
		// Values below 1 clamp to index 0.
		waveIndex = wave < 1 ? 0 : wave - 1;

		Quests.Set( "surviveto", 1 );
		Quests.ShowActivatedOnThisWave();

		iTween.ValueTo( gameObject, iTween.Hash(
			"time", 3.0f,
			"from", light.intensity,
			"to", originalLightIntensity * (1.0f - waveIndex / 7.0f),
			"easetype", iTween.EaseType.easeInOutSine,
			"onupdate", "updateLight"
		) );
		
		// Cancels a wave-start dialogue still waiting from the previous wave.
		StopAllCoroutines();
	}

	void updateLight ( object v ) {
		light.intensity = (float)v;
	}

	IEnumerator waveStartDialogueCoroutine () {
		yield return new WaitForSeconds( 7 );

		if ( Random.Range( 0, 2 ) == 0 ) {
			Wwise.Event( AK.EVENTS.PLAY_DIA_WAVESTART_SHINE, gameObject );
		}
		else {
			Wwise.Event( AK.EVENTS.PLAY_DIA_WAVESTART_GHOST, gameObject );
			UI.Instance.ShowGhost();
		}
	}

	void Update () {
		var lastTimer = timer;
		timer += Time.deltaTime;

		// Comparing against the previous frame's timer makes this run only on the single frame
		// that crosses one second.
		if ( lastTimer <= 1 && timer > 1 ) {
			if ( waveIndex < waves.Length ) {
				Wwise.Event( AK.EVENTS.PLAY_MUS_WAVESTART, gameObject );
				
				// The first wave always gets dialogue; later waves get it half the time.
				if ( Random.Range( 0, 2 ) == 0 || waveIndex == 0 ) {
					StartCoroutine( waveStartDialogueCoroutine() );
				}
			}
			else {
				GameObject.FindGameObjectWithTag( "GameController" ).GetComponent<PlayerDeath>().Won();
			}
		}

		if ( waveIndex < waves.Length ) {
			var wave = waves[ waveIndex ];

			// A wave ends only when no enemies remain and no entry has anything left to spawn.
			if ( EnemyHealth.Enemies.Count == 0 ) {
				bool waveEnd = true;
				
				foreach ( var e in wave.Entries ) {
					if ( e.Spawned < e.Count ) {
						waveEnd = false;
						break;
					}
				}
				
				if ( waveEnd ) {
					GoTo( CurrentWave + 1 );
					// Returns so this frame does not spawn from the finished wave's entries.
					return;
				}
			}

			foreach ( var e in wave.Entries ) {
				Spawn( e );
			}
		}
	}

	public void Spawn ( Entry e ) {
		// The nth instance (counting from 0) is due at Delay + n × Interval; with Delay 5,
		// Interval 2 and Count 3, spawns happen after 5, 7 and 9 seconds. Several can come out in
		// one long frame, and Interval 0 releases the whole Count at once.
		while ( e.Spawned < e.Count && timer > e.Delay + e.Spawned * e.Interval ) {
			SpawnPoint point;
			
			if ( e.SpawnTogether ) {
				// A SpawnTogether entry picks one random point the first time and reuses it for
				// every instance.
				if ( e.SpawnPoint == null ) {
					e.SpawnPoint = points[ Random.Range( 0, points.Count ) ];
				}
				point = e.SpawnPoint;
			}
			else {
				point = points[ Random.Range( 0, points.Count ) ];
			}

			Instantiate( e.Prefab, point.position + new Vector3(
				Random.Range( -point.radius, point.radius ),
				0,
				Random.Range( -point.radius, point.radius )
			), Quaternion.identity );

			e.Spawned++;
		}

		// Nothing in this class resets playedMusic, so the giant music plays at most once.
		if ( e.Music && !playedMusic && timer > e.Delay + e.MusicDelay ) {
			Wwise.Event( AK.EVENTS.PLAY_MUS_GIANT, gameObject );
			playedMusic = true;
		}
	}
	
	const float labelFadeTime = 1; // sec
	const float labelTime = 7; // sec
	const float labelDelayTime = 1; // sec

	void OnGUI () {
		// Skips drawing while no game time passes, such as when timeScale is 0.
		if ( Time.deltaTime == 0 ) {
			return;
		}

		if ( timer < labelTime && waveIndex < waves.Length ) {
			GUI.skin = skin;
			var style = GUI.skin.GetStyle( "Label" );

			style.alignment = TextAnchor.LowerCenter;
			style.fontSize = (int)( 48 * Init.retinaMultiplier );

			float alpha;
			if ( timer < labelDelayTime + labelFadeTime ) {
				// Fades in from 1 s to 2 s; at a timer of 1.5 the alpha is 0.5.
				alpha = Mathf.Min( ( timer - labelDelayTime ) / labelFadeTime, 1 );
			}
			else {
				// Fades out over the last second; at 6.5 s the alpha is 0.5.
				alpha = Mathf.Clamp01( ( labelTime - timer ) / labelFadeTime );
			}

			style.normal.textColor = new Color( 1, 0, 0, alpha );

			var text = string.Format( "Wave {0}", waveIndex + 1 );

			float w = 500 * Init.retinaMultiplier;
			float h = 65 * Init.retinaMultiplier;
			GUI.Label( new Rect( Screen.width * 0.5f - w * 0.5f, Screen.height * 0.8f - h, w, h ), text, style );
		}
	}

}
