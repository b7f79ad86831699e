/*
 * Hitscan pistol weapon with 10-round magazines, up to 5 magazines and a one-second reload. fire
 * aims at the given enemy's position or the target point, raycasts, draws tracers, and damages and
 * pushes any EnemyHealth on the hit collider. startReload empties the magazine and starts a timer,
 * and Update completes the reload once reloadProgress passes 1.
 */
using UnityEngine;

public class Pistol : Weapon
{
    const float fullDamageRadius = 40;
    const float kick = 20;
    const float knockBack = 50;
    const float reloadTime = 1;
    float reloadStart;

    protected override void startReload()
    {
        ammo = 0;
        state = ReloadState.Reloading;
        reloadStart = Time.time;
        Wwise.Event(AK.EVENTS.PLAY_WEAPON_RELOAD_PISTOL, transform.root.gameObject);
    }

    void Update()
    {
        if (state == ReloadState.Reloading && reloadProgress > 1)
        {
            ammo = magSize;
            // A mags value of -1 means magazines are never used up.
            if (mags != -1)
            {
                mags--;
            }
            state = ReloadState.Idle;
            player.StopReload();
        }
    }

    public override float reloadProgress
    {
        get
        {
            // Fraction of the reload done, e.g. 0.5 after half a second; it passes 1 once the
            // second has elapsed.
            return (Time.time - reloadStart) / reloadTime;
        }
    }

    public override int magSize
    {
        get { return 10; }
    }

    public override int maxMags
    {
        get { return 5; }
    }

    protected override float magEmptyTime
    {
        // 10 rounds times 0.25 gives 2.5 seconds.
        get { return magSize * 0.25f; }
    }

    protected override bool fire(Vector3 target, EnemyHealth enemy, bool critical, bool fireMode)
    {
        if (ammo > 0)
        {
            // When an enemy is given, the shot aims at its position and the target point is
            // ignored.
            var dir = (enemy == null ? target : enemy.transform.position) - transform.position;
            float mag = dir.magnitude;

            dir /= mag;
            
            BulletTracers.Light(transform.position, 0.1f);
            RaycastHit hit;
            // The ray reaches 2 units past the aim point so the aimed surface is reached.
            if (Physics.Raycast(transform.position, dir, out hit, mag + 2, RaycastMask))
            {
                BulletTracers.Draw(transform.position, hit.point, 24, 0.05f);
                BulletTracers.Light(hit.point, 0.1f);
                if (hit.collider.gameObject != null)
                {
                    var enemyHealth = hit.collider.gameObject.GetComponent<EnemyHealth>();
                    if (enemyHealth != null)
                    {
                        // Hits beyond 40 units deal half damage: a critical hit on the aimed enemy
                        // at 50 units deals 1.1 times 0.5, which is 0.55, the same as a normal
                        // close hit.
                        float multiplier = hit.distance < fullDamageRadius ? 1 : 0.5f;

                        float damage;
                        if (enemyHealth == enemy && critical)
                        {
                            damage = 1.1f * multiplier;
                        }
                        else
                        {
                            damage = 0.55f * multiplier;
                        }

                        if (fireMode)
                        {
                            damage *= FireModeMultiplier;
                        }

                        enemyHealth.Damage(damage);
                        
                        // The push scales with damage: 0.55 damage gives an impulse of 27.5 along
                        // the shot direction.
                        enemyHealth.transform.root.GetComponent<Rigidbody>().AddForce(dir * damage * knockBack, ForceMode.Impulse);
                    }
                }
            }
            else
            {
                // On a miss the tracer and light go to the target point.
                BulletTracers.Draw(transform.position, target, 24, 0.05f);
                BulletTracers.Light(target, 0.1f);
            }

            ammo--;
            Wwise.Event(AK.EVENTS.PLAY_WEAPON_FIRE_PISTOL, transform.root.gameObject);

            return true;
        }
        return false;
    }
}
