/*
 * A purchasable, upgradeable turret that runs on a draining energy charge. Awake wires
 * InteractiveItem callbacks: a tap buys the next level, and coming in range while the turret is
 * empty uses up the player's carried battery to recharge it. While energy lasts, Update picks and
 * tracks an enemy, turns the gyroscope toward it and fires at the level's interval once aimed.
 * fire raycasts, damages what it hits and reports kills to Quests. At zero energy, the gyroscope
 * turns back to the turret's up direction.
 */
using UnityEngine;
using System.Linq;

[RequireComponent( typeof( InteractiveItem ) )]
public class Turret : MonoBehaviour {

	const float minRadius = 8;
	/// <summary>
	/// A full charge drains to zero in 120 seconds.
	/// </summary>
	const float energyDrainRate = 1.0f / 120.0f;
	const float knockBack = 50;
	const float minAimDot = 0.97f;

	public Transform gyroscope, muzzle;
	public new Animation animation;

	EnemyHealth enemy;

	InteractiveItem interactiveItem;

	[System.Serializable]
	public class Level {

		public AnimationClip animation;
		public float interval;
		public GameObject[] meshes;
		public int cost;
		
	}

	public float maxRadius;
	public float rotationSpeed;
	public Level[] levels;

	static Quaternion globalUpRotation = Quaternion.LookRotation( Vector3.up );
	Quaternion lastActiveRotation = Quaternion.identity;

	float energy; // 0 empty, 1 full

	int _level;
	/// <summary>
	/// Hides the renderers of every level's meshes and then shows only the current level's. The
	/// prompt shows the next level's cost. The &amp;= can clear tappable but never set it; with
	/// three levels, level 2 gives 2 + 1 &lt; 3 false, so tapping stops.
	/// </summary>
	public int level {
		get {
			return _level;
		}
		set {
			_level = value;

			for ( int i = 0; i < levels.Length; i++ ) {
				foreach ( var r in levels[ i ].meshes.SelectMany( x => x.GetComponentsInChildren<Renderer>() ) ) {
					r.enabled = false;
				}
			}

			foreach ( var r in levels[ _level ].meshes.SelectMany( x => x.GetComponentsInChildren<Renderer>() ) ) {
				r.enabled = true;
			}

			if ( _level + 1 < levels.Length ) {
				interactiveItem.prompt = string.Format("·{0}", levels[ _level + 1 ].cost );
			}
			
			interactiveItem.tappable &= _level + 1 < levels.Length;
		}
	}

	Vector3 originalBatteryPosition;

	void Awake () {
		originalBatteryPosition = battery.localPosition;
		// Starts the battery pushed out by four times its depth, the drained look.
		battery.localPosition = originalBatteryPosition + new Vector3( 0, 0, battery.localScale.z * 4 );

		interactiveItem = GetComponent<InteractiveItem>();

		interactiveItem.OnInteract += () => {
			var player = GameObject.FindGameObjectWithTag( "Player" ).GetComponent<Player>();
			
			// Buying needs a next level to exist, and the cost is deducted only when the player
			// has enough dosh.
			int cost = levels[ level + 1 ].cost;
			if ( player.dosh >= cost ) {
				Wwise.Event( AK.EVENTS.PLAY_PURCHASE_COMPLETE, gameObject );
				player.dosh -= cost;
				level++;
			}
		};
		
		interactiveItem.unlocked = () => {
			var playerObj = GameObject.FindGameObjectWithTag( "Player" );

			int cost = levels[ level + 1 ].cost;
			
			// Unlocked when a player exists and has at least the next level's cost.
			return playerObj != null && !( playerObj.GetComponent<Player>().dosh < cost );
		};
		
		interactiveItem.OnEnteredRange += () => {
			if ( level == levels.Length - 1 ) {
				interactiveItem.tappable = false;
			}
			
			// Installs the player's battery only into an empty turret, destroying the carried one.
			if ( energy <= 0 ) {
				var playerObj = GameObject.FindGameObjectWithTag( "Player" );
		
				if ( playerObj != null ) {
					var player = playerObj.GetComponent<Player>();

					if ( player.battery != null ) {
						var batt = player.battery;
						batt.Detach();
						GameObject.Destroy( batt.gameObject );
						Recharge();
					}
				}
			}
		};
		
		level = 0;
		gyroscope.rotation = upRotation;
	}

	Quaternion upRotation {
		get {
			// Composes the turret's rotation with a look-up rotation, so the unpowered gyroscope
			// points along the turret's local up.
			return transform.rotation * globalUpRotation;
		}
	}

	/// <summary>
	/// Recharge Turret
	/// </summary>
    public bool Recharge() {
        // Refills to full only when empty and returns whether it did.
        if (energy <= 0)
        {
            energy = 1;

		    Wwise.Event( AK.EVENTS.PLAY_BATTERY_INSTALL, gameObject );

            return true;
        }

        return false;
    }

    public Transform battery;

	float timer;

	void Update () {
		if ( energy > 0 ) {
			// The battery slides out as energy falls: at half energy it sits 1.75 × its depth
			// beyond the original position.
			battery.localPosition = originalBatteryPosition + new Vector3( 0, 0, battery.localScale.z * 3.5f * ( 1 - energy ) );
			
			energy -= Time.deltaTime * energyDrainRate;

			// Plays once: the next frame fails the energy > 0 check.
			if ( energy < 0 ) {
				Wwise.Event( AK.EVENTS.PLAY_BATTERY_EXPIRE, gameObject );
			}

			timer += Time.deltaTime;
			
			if ( enemy == null || !enemy.alive ) {
				enemy = EnemyHealth.Query( muzzle.position, maxRadius );

				// rotate to resting position

				gyroscope.rotation = Quaternion.Slerp( gyroscope.rotation, lastActiveRotation, Time.deltaTime * rotationSpeed );
			}
			else {
				var toEnemy = enemy.transform.position - muzzle.position;
				var dist = toEnemy.magnitude;
				toEnemy /= dist;
				// Re-targets when the enemy is beyond maxRadius or closer than 4 units, half of
				// minRadius.
				if ( dist > maxRadius || dist < minRadius * 0.5f ) {
					// enemy moved out of range
					enemy = EnemyHealth.Query( muzzle.position, maxRadius, minRadius );
				}
				else {
					lastActiveRotation = Quaternion.LookRotation( toEnemy );

					gyroscope.rotation = Quaternion.Slerp( gyroscope.rotation, lastActiveRotation, Time.deltaTime * rotationSpeed );

					// Fires only after the level's interval has elapsed and the muzzle is within
					// the 0.97 dot of the enemy direction.
					if ( timer > levels[ level ].interval && Vector3.Dot( muzzle.forward, toEnemy ) > minAimDot ) {
						timer = 0;
						fire( toEnemy, dist );
					}
				}
			}
		}
		else {
			gyroscope.rotation = Quaternion.Slerp( gyroscope.rotation, upRotation, Time.deltaTime * rotationSpeed );
		}
	}

	void fire ( Vector3 toEnemy, float distance ) {
		int enemiesBefore = EnemyHealth.Enemies.Count;

		animation.Stop();
		animation.Play( levels[ level ].animation.name );

		Wwise.Event( AK.EVENTS.PLAY_TURRETFIRE, gameObject );
		
		BulletTracers.Light( muzzle.position, 0.1f, default( Color ) );

		RaycastHit hit;
		// Reaches two units past the target so that the enemy's collider is still hit.
		if ( Physics.Raycast( muzzle.position, toEnemy, out hit, distance + 2, ~( 1 << 2 | 1 << 9 | 1 << 10 | 1 << 11 | 1 << 13 | 1 << 16 ) ) ) {
			BulletTracers.Draw( muzzle.position, hit.point, 24, 0.05f, default( Color ) );
			BulletTracers.Light( hit.point, 0.1f, default( Color ) );

			if ( hit.collider.gameObject != null ) {
				var h = hit.collider.gameObject.GetComponent<EnemyHealth>();

				if ( h != null ) {
					const float closeDamageMod = 1;
					const float farDamageMod = 0.5f;

					// Hits closer than half of maxRadius deal full damage; with maxRadius 20, a
					// hit at 8 on the tracked enemy deals 1.1, and one at 15 on another enemy
					// deals 0.275.
					float damageMod = hit.distance < maxRadius * 0.5f ? closeDamageMod : farDamageMod;

					float damage;
					if ( h == enemy ) {
						damage = 1.1f * damageMod;
					}
					else {
						damage = 0.55f * damageMod;
					}

					h.Damage( damage );

					h.transform.root.GetComponent<Rigidbody>().AddForce( toEnemy * damage * knockBack, ForceMode.Impulse );
				}
			}
		}
		else {
			// With nothing hit, the tracer is drawn to the tracked enemy without dealing damage.
			BulletTracers.Draw( muzzle.position, enemy.transform.position, 24, 0.05f, default( Color ) );
			BulletTracers.Light( enemy.transform.position, 0.1f, default( Color ) );
		}

		// Kills are counted as the drop in EnemyHealth.Enemies across this shot.
		int enemiesKilled = enemiesBefore - EnemyHealth.Enemies.Count;
		if ( enemiesKilled > 0 ) {
			Quests.Add( "weaponkill", enemiesKilled, "Turret" );
			
			if ( enemiesKilled > 1 ) {
				Quests.Set( "multikill", enemiesKilled );
			}
		}
	}

}
