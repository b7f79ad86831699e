/*
 * Keeps health as a fraction from 0 to 1. Damage sets off a brief material flash and resets
 * rechargeTimer, which serves as both the invincibility window and the regeneration delay.
 * Reaching zero calls Player.Die, and full recovery after dropping below 0.55 reports a near-death
 * quest event.
 */
using UnityEngine;

public class PlayerHealth : MonoBehaviour
{
	const float damageFlashTime = 0.1f;
	const float nearDeathThreshold = 0.55f;
	
	public float
		rechargeDelay = 5f,
		rechargeTime = 2f,
		invincibilityPeriod = 0.25f;
	float
		rechargeTimer;
	public SkinnedMeshRenderer
		sprite;
	float
		damageFlashTimer;
	
	bool
		nearDeath = false;
	
	Material
		originalSpriteMaterial;
	public Material
		damageMaterial;
	
	public Player
		player;

	[HideInInspector]
	public float
		value { get; private set; }
	
	void Start()
	{
		value = 1f;
	}

	void Awake()
	{
		// Caches the material before any damage flash swaps it.
		originalSpriteMaterial = sprite.material;
	}
	
	public void Damage(float damage)
	{
		// Hits within 0.25 s of the last hit, or of spawning (the timer starts at 0), are ignored,
		// as are damage of 0 or less and hits while already dead.
		if (rechargeTimer > invincibilityPeriod && damage > 0 && value > 0) {
			value = Mathf.Clamp(value - damage, 0f, 1f);
			if (value < nearDeathThreshold) {
				nearDeath = true;
			}
			rechargeTimer = 0f;
			if (value == 0) {
				Die();
			} else {
				sprite.material = damageMaterial;
				damageFlashTimer = damageFlashTime;
			}
		}
	}
	
	public void Die()
	{
		sprite.material = originalSpriteMaterial;
		player.Die();
	}
	
	public bool Buff(float buff)
	{
		// Returns false at full health, so callers can tell whether the buff had any effect.
		if (value < 1f) {
			value = Mathf.Clamp(value + buff, 0f, 1f);
			return true;
		} else {
			return false;
		}
	}
	
	void Update()
	{
		if (damageFlashTimer > 0f) {
			damageFlashTimer -= Time.deltaTime;
			if (damageFlashTimer < 0f) {
				sprite.material = originalSpriteMaterial;	
			}
		}

		float prevTimer = rechargeTimer;
		rechargeTimer += Time.deltaTime;
		
		if (value < 1f) {
			if (rechargeTimer > rechargeDelay) {
				// After 5 s without damage, health above 0.55 jumps to full on the frame the delay
				// is crossed. Otherwise it climbs by 1/rechargeTime per second; for example 0.3
				// reaches full in 1.4 s.
				if (prevTimer < rechargeDelay && value > nearDeathThreshold) {
					value = 1;
				}
				value = Mathf.Clamp(value + Time.deltaTime / rechargeTime, 0f, 1f);
			}
		} else {
			if (nearDeath) {
				Quests.Add("neardeath");
				nearDeath = false;
			}
		}
	}
}
