/*
 * Damages enemies in a sphere only while Player has it enabled during a roll. Enabling it hits
 * everything already overlapping, and OnTriggerEnter hits anything that enters later. Kills during
 * one roll build a combo that is reported when the damager is disabled.
 */
using UnityEngine;

public class PlayerMeleeDamager : MonoBehaviour
{
	const float rollDamage = 0.6f;
	
	int combo;
	bool postedWwiseEvent;
	
	void Awake()
	{
		// Stays off until the first roll.
		enabled = false;
	}
	
	public void Enable(bool enabled)
	{
		if (enabled && !this.enabled) {
			Quests.StorageSet("nomelee", 0);
			combo = 0;
			postedWwiseEvent = false;

			SphereCollider collider = GetComponent<SphereCollider>();
			// OnTriggerEnter fires only on entry, so enemies already inside the sphere are caught
			// here.
			foreach (Collider other in Physics.OverlapSphere(transform.position, collider.radius)) {
				damage(other);
			}
		} else if (!enabled && this.enabled) {
			// The quest gets the combo only above 1, but the kill bark receives any count.
			if (combo > 1) {
				Quests.Set("meleecombo", combo);
			}
			UI.Instance.Killbark(combo);
			combo = 0;
			postedWwiseEvent = false;
		}
		this.enabled = enabled;
	}

	void damage(Collider other)
	{
		EnemyHealth enemy = other.gameObject.GetComponent<EnemyHealth>();
		if (enemy != null) {
			enemy.Damage(rollDamage);
			// The melee sound plays at most once per roll.
			if (!postedWwiseEvent) {
				postedWwiseEvent = true;
				Wwise.Event(AK.EVENTS.PLAY_PLAYER_MELEE, transform.root.gameObject);
			}
			if (!enemy.alive) {
				string type = enemy.type;
				Quests.Add("melee", 1, type);
				++combo;
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Unity still sends trigger messages to disabled behaviours, so this check is what limits
		// damage to rolls.
		if (enabled) {
			damage(other);
		}
	}
}
