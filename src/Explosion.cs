/*
 * Spawns an explosion prefab with sound and camera shake. It then damages and knocks back every
 * enabled enemy inside damageRadius, and the player too when damagePlayer is set.
 */
using UnityEngine;
using System;

public class Explosion {
	private const float knockBack = 80;


	private const int raycastMask = 0;

	public static void Go(GameObject prefab, Vector3 pos, bool damagePlayer, float damageRadius = 30, float damage = 1, float criticalRadius = 10, float criticalDamage = 3){
		GameObject go = (GameObject)UnityEngine.Object.Instantiate (prefab, pos, Quaternion.identity);
		Wwise.Event (AK.EVENTS.PLAY_EXPLO, go);
		PlayerCamera.Shake ();

		//some nasty stuff here cause enemies are being removed from the list in the middle of iteration
		int c = EnemyHealth.Enemies.Count;
		// Going backwards with the index clamped to the current count keeps i valid when a damaged
		// enemy dies and Die removes it. For example, with five enemies a death at index 4 leaves
		// four, and the next index is 3.
		for(var i=c-1; i>=0; i = Math.Min(i - 1, EnemyHealth.Enemies.Count - 1)){
			var e = EnemyHealth.Enemies[i];
			if(e.enabled){
				Vector3 direction = (e.transform.position - pos);
				float distance = direction.magnitude;
				direction = direction / distance;
				distance -= e.GetComponent<Collider>().bounds.size.magnitude;
				if(distance < damageRadius){
					// Distance is measured past the collider's bounding diagonal. With the
					// defaults, a target 5 away takes 3 damage and a 240 impulse, and one 25 away
					// takes 1 damage and an 80 impulse.
					float d = distance < criticalRadius ? criticalDamage : damage;
					e.Damage (d);
					e.transform.root.GetComponent<Rigidbody>().AddForce(direction * d * knockBack, ForceMode.Impulse);
				}
			}
		}

		if(damagePlayer){
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if(player != null){
				Vector3 direction = (player.transform.position - pos);
				float distance = direction.magnitude;
				direction = direction / distance;
				distance -= player.GetComponent<Collider>().bounds.size.magnitude;
				if(distance < damageRadius){
					float d = distance < criticalRadius ? criticalDamage : damage;
					var health = player.GetComponent<PlayerHealth>();
					health.Damage (d);
					player.GetComponent<Rigidbody>().AddForce(direction * d * knockBack, ForceMode.Impulse);
				}
			}
		}
	}
}
