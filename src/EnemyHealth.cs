/*
 * Tracks one enemy's health and keeps a static list of live enemies. Incoming damage passes
 * through a chain of filters and flashes the sprite. On death the enemy drops loot, updates kill
 * and same-type streak quests, fires Died, and plays a random death animation before the root
 * object is destroyed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class EnemyHealth : MonoBehaviour {
	private const float damageFlashTime = 0.1f;

	public delegate void EnemyDied();
	public event EnemyDied Died;

	public SkinnedMeshRenderer sprite;
	public float health = 1;
	public AnimationClip[] deathAnimations;
	public Animation animation;
	public string type;
	public float deathOffsetTime = 2;
	public Vector3 deathOffset;
	public bool kinematicAfterDeath;
	public GameObject deathParticleSystem;

	public string wwiseDeathEvent;

	float originalHealth;

	public bool alive { get { return health > 0; } }

	public static List<EnemyHealth> Enemies = new List<EnemyHealth>();

	List<Func<float,float>> filters = new List<Func<float,float>>();

	public void AddFilter(Func<float,float> f){
		filters.Add (f);
	}

	/// <summary>
	/// Returns the nearest enabled enemy whose distance, less its collider's bounding diagonal and
	/// clamped at zero, lies strictly between minRadius and radius, or null. For example, with
	/// radius 5 an enemy 4 away with a 1-unit diagonal scores 3.
	/// </summary>
	public static EnemyHealth Query(Vector3 pos, float radius, float minRadius = -1){
		float minMag = radius;
		EnemyHealth ret = null;
		foreach(var x in Enemies){
			if(x.enabled){
				float magnitude = Mathf.Max(0, (x.transform.position - pos).magnitude - x.GetComponent<Collider>().bounds.size.magnitude);
				if(minRadius < magnitude && magnitude < minMag){
					minMag = magnitude;
					ret = x;
				}
			}
		}
		return ret;
	}

	void Start(){
		originalHealth = health;
		Enemies.Add (this);
	}

	void OnDestroy(){
		Enemies.Remove (this);
	}

	private float damageTimer = damageFlashTime;
	public void Damage(float damage){
		if(enabled){
			if(health > 0){
				float originalDamage = damage;
				// Each filter receives the previous one's output, in the order the filters were
				// added.
				foreach(var x in filters){
					damage = x (damage);
				}
				if(damage > 0){
					Wwise.Event (AK.EVENTS.PLAY_SHOOT_HIT, gameObject);
					// This is true only when the hit lands on untouched health, so a kill from
					// full health is reported to loot as a one-shot.
					bool shot1 = health == originalHealth;
					health -= damage;
					damageTimer = damageFlashTime;
					sprite.material.color = Color.red;
					if(health <= 0){
						Die (shot1);
					}
				}else if(originalDamage > 0){
					Wwise.Event (AK.EVENTS.PLAY_SHOOT_INEFFECTIVE, gameObject);
					damageTimer = damageFlashTime;
					sprite.material.color = Color.blue;
				}
			}
		}
	}

	public void Die(bool oneShot = false){
		Enemies.Remove (this);
		LootDropper.Go (transform.root.position, 10, type, oneShot);
		string asdf = type;
		Quests.Add ("kill", 1, asdf);

		// Storage remembers the type of the last kill. A repeat adds to that type's streak;
		// otherwise the old type's streak resets to zero and the new type starts at one.
		string bobby = Quests.StorageGet("killinarow") as string;
		if(bobby == type){
			asdf = type;
			Quests.Add ("killinarow", 1, asdf);
		}else{
			if(bobby != null){
				Quests.Set ("killinarow", 0, bobby);
			}
			Quests.StorageSet ("killinarow", type);
			Quests.Set ("killinarow", 1, type);
		}


		if(Died != null){
			Died();
		}

		if(deathParticleSystem != null){
			Instantiate (deathParticleSystem, transform.position, Quaternion.identity);
		}

		Wwise.Event (wwiseDeathEvent, transform.root.gameObject);

		animation.Stop ();
		if(deathAnimations.Length > 0){
			// This stops every script on the root, including this one when it sits there, while
			// the death animation plays.
			var arr = transform.root.gameObject.GetComponents<MonoBehaviour>();
			foreach(var x in arr){
				x.enabled = false;
			}
			//turn root into an npc by removing the enemy layer
			transform.root.gameObject.layer = Constants.IgnoreRaycast;
			if(kinematicAfterDeath){
				transform.root.GetComponent<Rigidbody>().isKinematic = true;
			}
			AnimationClip anim = deathAnimations[UnityEngine.Random.Range(0, deathAnimations.Length)];
			float time = anim.length;
			animation.Play(anim.name);
			// With a 2-second clip and deathOffsetTime 2, the body starts moving at 1 s, shrinks
			// from 2.5 s and is destroyed at 3 s.
			float delay = time * 0.5f;
			iTween.MoveTo(animation.gameObject, iTween.Hash("position", animation.transform.localPosition + deathOffset, "islocal", true, "time", deathOffsetTime, "delay", delay));
			iTween.ScaleTo(animation.gameObject, iTween.Hash("scale", Vector3.zero, "islocal", true, "time", 0.5f, "delay", delay + deathOffsetTime - 0.5f));
			Destroy (transform.root.gameObject, delay + deathOffsetTime);
		}else{
			Destroy (transform.root.gameObject);
		}
		enabled = false;
	}

	void Update(){
		if(damageTimer > 0){
			damageTimer -= Time.deltaTime;
			if(damageTimer < 0){
				sprite.material.color = Color.black;
			}
		}
	}
}
