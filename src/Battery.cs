/*
 * A pickup battery that a player carries, throws or feeds to a turret. Attach turns off its
 * physics and colliders and parents it to the player's attach point, and Detach restores them and
 * records the time. OnRoll detaches and lobs it, arming an explosion on its next collision.
 * Trigger contacts let a turret consume it, or let a player with no battery pick it up once
 * detachDelay has passed.
 */
using UnityEngine;

public class Battery : MonoBehaviour
{
	private const float detachDelay = 0.5f;

    private bool explodeOnImpact;

    public float throwSpeed;

    public GameObject explosion;

	private GameObject player;
	private float detachTime;

	public void Attach(GameObject player)
	{
		Wwise.Event(AK.EVENTS.PLAY_BATTERY_PICKUP, gameObject);
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Rigidbody>().detectCollisions = false;
		GetComponent<SphereCollider>().enabled = false;
		GetComponent<CapsuleCollider>().enabled = false;

		var pControl = player.GetComponent<Player>();

		transform.parent = pControl.batteryAttachPoint;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);

		pControl.battery = this;
		this.player = player;
	}

	public void Detach()
	{
		// Recorded so OnTriggerEnter ignores players for detachDelay seconds; otherwise a player
		// still overlapping it could grab it again at once.
		detachTime = Time.time;
		player.GetComponent<Player>().battery = null;
		GetComponent<SphereCollider>().enabled = true;
		GetComponent<CapsuleCollider>().enabled = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().detectCollisions = true;

		transform.parent = null;
		transform.rotation = Quaternion.Euler(0f, 45f, 0f);
		transform.localScale = Vector3.one;

		player = null;
	}
    
    public void OnRoll(Vector3 direction)
    {
        this.explodeOnImpact = true;
        Detach();

        // Flatten and normalise the roll direction, then set y to 0.7 and normalise again, giving
        // a lob about 35 degrees above horizontal.
        Vector3 lob = direction;
        lob.y = 0;
        lob.Normalize();
        lob.y = 0.7f;
        lob.Normalize();

        // Moves the battery half the length of its collider bounds' extents along the lob before
        // the velocity is set.
        transform.position += 0.5f * GetComponent<Collider>().bounds.extents.magnitude * lob;
        GetComponent<Rigidbody>().velocity = lob * throwSpeed;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (explodeOnImpact)
        {
            explodeOnImpact = false;
            Explode();
        }
    }

    public void Explode() {
 		int enemiesBefore = EnemyHealth.Enemies.Count;

		Explosion.Go(explosion, transform.position, false, 30f, 1f, 10f, 3f);

		// Kills are counted as the drop in the enemy list across the explosion: 5 before and 2
		// after gives 3, which adds 3 to weaponkill and sets multikill to 3.
		int killed = enemiesBefore - EnemyHealth.Enemies.Count;
		
		if(killed > 0) {
			Quests.Add("weaponkill", killed, "Flame Energy");
			if(killed > 1)
				Quests.Set("multikill", killed);
		}

        Destroy(gameObject);
	}

	void OnTriggerEnter(Collider other)
	{
		GameObject go = other.gameObject;
		Turret t = go.GetComponent<Turret>();
		if (t != null) {
			// Only a successful recharge consumes the battery; a held one is detached first so the
			// player's battery reference is cleared.
			if (t.Recharge()) {
				if (player != null)
					Detach();
				Destroy(gameObject);
			}
		} else if (!explodeOnImpact && Time.time - detachTime > detachDelay) {
			Player p = go.GetComponent<Player>();
			if (p != null && p.battery == null)
				Attach(go);
		}
	}
}
