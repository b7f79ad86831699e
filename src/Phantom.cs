/*
 * Adds teleporting to a melee enemy. In Normal state MeleeAI runs; once a random interval has
 * passed and the player is missing or beyond aggro range, the Phantom enters Teleporting, which
 * disables MeleeAI, stops movement and plays particles and a sound. After teleportTime it returns
 * to Normal, moving to a NavMesh point on a ring around the player, facing them and requesting an
 * immediate repath. On death it spawns an explosion and counts quest kills from how much the enemy
 * list shrank.
 */
using UnityEngine;

[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(MeleeAI))]
[RequireComponent(typeof(PathFinder))]
[RequireComponent(typeof(RigidbodyController))]
public class Phantom : MonoBehaviour
{
    enum State
    {
        Normal,
        Teleporting,
    }
    
    public GameObject explosion;
    public float minTeleportInterval;
    public float maxTeleportInterval;
    float teleportInterval;
    public float teleportTime;
    public ParticleSystem teleportParticles;
    public float teleportRadius;
    float stateTimer;

    State state;
    MeleeAI meleeAi;
    RigidbodyController controller;
    PathFinder pathFinder;

    void Awake()
    {
        var enemyHealth = GetComponent<EnemyHealth>();
		enemyHealth.Died += () =>
        {
            // Kills are counted from the enemy list size around the explosion: 7 before and 4
            // after records 3 weapon kills and sets the multikill and phantomkill values to 3.
            var numKilled = EnemyHealth.Enemies.Count;
            Explosion.Go(explosion, transform.position, true);
            var numKilledFromThis = numKilled - EnemyHealth.Enemies.Count;
            if (numKilledFromThis > 0)
            {
                Quests.Add("weaponkill", numKilledFromThis, "Phantom");
                if (numKilledFromThis > 1)
                {
                    Quests.Set("multikill", numKilledFromThis, null);
                    Quests.Set("phantomkill", numKilledFromThis, null);
                }
            }
        };
		enemyHealth.AddFilter(damage =>
        {
            if (state == State.Teleporting)
            {
                // Damage taken while teleporting is doubled.
                damage *= 2f;
            }
            return damage;
        });

        meleeAi = GetComponent<MeleeAI>();
        controller = GetComponent<RigidbodyController>();
        pathFinder = GetComponent<PathFinder>();

        teleportInterval = UnityEngine.Random.Range(minTeleportInterval, maxTeleportInterval);
    }

    void changeState(State s)
    {
        if (s != state)
        {
            stateTimer = 0;
            meleeAi.enabled = s == State.Normal;
            if (s == State.Normal)
            {
                // With no player the look target stays at the world origin.
                var lookTarget = Vector3.zero;
                Vector3 newPos;
                var player = GameObject.FindGameObjectWithTag("Player");
                if (player == null)
                {
                    newPos = transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * new Vector3(0, 0, teleportRadius);
                }
                else
                {
                    lookTarget = player.transform.position;
                    // The ring radius is the smaller of the current distance and teleportRadius:
                    // 20 units away with a radius of 8 lands 8 units from the player in a random
                    // direction.
                    newPos = lookTarget + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * new Vector3(0, 0, Mathf.Min((transform.position - player.transform.position).magnitude, teleportRadius));
                }
                NavMeshHit hit;
                // If no NavMesh point is found within teleportRadius the Phantom stays where it
                // is, but the interval is still re-rolled and the state still returns to Normal.
                if (NavMesh.SamplePosition(newPos, out hit, teleportRadius, 1))
                {
                    transform.position = hit.position + new Vector3(0, controller.hoverHeight, 0);
                    meleeAi.LookAtImmediate(lookTarget);
                    pathFinder.ScheduleImmediateRepath();
                }
                teleportInterval = UnityEngine.Random.Range(minTeleportInterval, maxTeleportInterval);
            }
            else if (s == State.Teleporting)
            {
                Wwise.Event(AK.EVENTS.PLAY_PHANTOM_TELEPORT, gameObject);
                teleportParticles.Play();
                controller.mode = RigidbodyController.Mode.Stop;
            }
            state = s;
        }
    }

    void Update()
    {
        stateTimer += Time.deltaTime;
        switch (state)
        {
            case State.Normal:
                // Particles started for the teleport keep playing until teleportTime after
                // reappearing.
                if (teleportParticles.isPlaying && stateTimer > teleportTime)
                {
                    teleportParticles.Stop();
                }
                // Once the interval has passed, the distance check repeats every frame until the
                // player is far enough away.
                if (stateTimer > teleportInterval)
                {
                    var player = GameObject.FindGameObjectWithTag("Player");
                    if (player == null || (player.transform.position - transform.position).magnitude > meleeAi.aggroRadius)
                    {
                        changeState(State.Teleporting);
                    }
                }
                break;
            case State.Teleporting:
                if (stateTimer > teleportTime)
                {
                    changeState(State.Normal);
                }
                break;
        }
    }
}
