/*
 * Sniper weapon with a five-round magazine that fires at most once every 1.4 seconds and damages
 * every enemy inside a narrow cone up to the first obstacle. The base class calls fire and
 * startReload, and Update ends the reload once reloadProgress passes 1.
 */
using UnityEngine;

public class Sniper : Weapon {

	const float kick = 40;
	const float knockBack = 60;

	const float reloadTime = 1.5f; // sec

	const float minDamageDot = 0.98f;
	const float maxDamageDistance = 150;
	const float baseDamage = 0.9f;
	
	const float fireInterval = 1.4f; // sec
	
	/// <summary>
	/// Clears the listed layer bits so the raycast passes through those layers.
	/// </summary>
	protected const int notPlayerOrEnemyMask = ~( 1 << 2 | 1 << 9 | 1 << 10 | 1 << 11 | 1 << 12 | 1 << 13 | 1 << 15 | 1 << 16 );
	
	float reloadStart;

	protected override void startReload() {
		ammo = 0;
		
		state = ReloadState.Reloading;
		reloadStart = Time.time;
		
		Wwise.Event( AK.EVENTS.PLAY_WEAPON_RELOAD_SNIPER, transform.root.gameObject );
	}

	float lastFire;

	/// <summary>
	/// Ends a reload 1.5 s after it starts and refills ammo; a mags value of -1 is never
	/// decremented.
	/// </summary>
	private void Update () {
		if ( state == ReloadState.Reloading && reloadProgress > 1 ) {
			player.StopReload();
			ammo = magSize;
			if ( mags != -1 ) {
				mags -= 1;
			}
			state = ReloadState.Idle;
		}
	}

	public override float reloadProgress {
		get {
			// Not clamped: 0.75 s into a reload gives 0.5, and the value keeps rising past 1.
			return ( Time.time - reloadStart ) / reloadTime;
		}
	}

	public override int magSize {
		get {
			return 5;
		}
	}

	public override int maxMags {
		get {
			return 5;
		}
	}

	protected override float magEmptyTime {
		get {
			// 5 rounds × 1.4 s × 1.25 gives 8.75 seconds.
			return magSize * fireInterval * 1.25f;
		}
	}

	protected override bool fire ( Vector3 target, EnemyHealth enemy, bool critical, bool fireMode ) {
		if ( ammo > 0 && Time.time - lastFire > fireInterval ) {
			lastFire = Time.time;

			BulletTracers.Light( transform.position, 1, default( Color ) );

			var toDirection = target - transform.position;
			var toDistance = toDirection.magnitude;
			toDirection /= toDistance;
			// The ray and the damage cone aim at the locked enemy when there is one, while the
			// tracer follows toDirection toward the target point.
			var dir = Vector3.Normalize( ( enemy == null ? target : enemy.transform.position ) - transform.position );

			var dist = maxDamageDistance;

			RaycastHit hit;
			if ( Physics.Raycast( transform.position, dir, out hit, maxDamageDistance, notPlayerOrEnemyMask ) ) {
				dist = hit.distance;
				if ( dist < toDistance ) {
					BulletTracers.Light( hit.point, 0.1f, default( Color ) );
				}
			}
			
			if ( dist > toDistance ) {
				BulletTracers.Light( target, 0.1f, default( Color ) );
			}
			
			BulletTracers.Draw( transform.position, transform.position + toDirection * dist, 200, 2, Color.white );

			// Fire mode raises 0.9 to 1.17, and the locked enemy takes triple that, 3.51.
			var damage = fireMode ? baseDamage * 1.3f : baseDamage;

			for ( var i = EnemyHealth.Enemies.Count - 1; i >= 0; ) {
				var hp = EnemyHealth.Enemies[ i ];

				var toEnemy = hp.transform.position - transform.position;
				var toEnemyDistance = toEnemy.magnitude;
				toEnemy /= toEnemyDistance;
				// The dot above 0.98 allows roughly 11 degrees off the aim axis, and only enemies
				// nearer than the obstacle are hit.
				if ( toEnemyDistance < dist && Vector3.Dot( toEnemy, dir ) > minDamageDot ) {
					var damageMod = damage;
					if ( hp == enemy ) {
						damageMod *= 3;
					}

					hp.transform.root.GetComponent<Rigidbody>().AddForce( toDirection * damageMod * knockBack, ForceMode.Impulse );
					hp.Damage( damageMod );
				}
				
				// If damage shrinks EnemyHealth.Enemies, clamping to the new last index keeps i in
				// range.
				i = System.Math.Min( i - 1, EnemyHealth.Enemies.Count - 1 );
			}

			ammo--;

			Wwise.Event( AK.EVENTS.PLAY_WEAPON_FIRE_SNIPER, transform.root.gameObject );

			return true;
		}

		return false;
	}

}
