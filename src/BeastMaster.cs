/*
 * An enemy that cycles through three states. In Normal it keeps roughly goalDistance from the
 * player through the path finder and plays walk or idle clips. In Spawning it summons for
 * spawnTime seconds and takes no damage. In PostSpawn it has created its minions and takes double
 * damage for postSpawnTime seconds before returning to Normal. changeState is the only place the
 * state changes, and it resets stateTimer, which Update compares against each state's duration.
 */
using UnityEngine;
using System.Linq;

public class BeastMaster : MonoBehaviour
{
    /// <summary>
    /// Seconds out of Target mode before idle clips replace walk clips; Awake also uses this value
    /// as the playback speed of summoning clips.
    /// </summary>
    private const float idleTimerThreshold = 0.25f;

    public float goalDistance = 40f;
    public float goalDistanceTolerance = 5f;
    public float minSpawnDelay = 5f;
    public float maxSpawnDelay = 60f;
    public float spawnRadius = 12f;
    public float spawnTriggerRadius = 30f;
    public int spawnCount = 3;
    public float spawnTime = 4f;
    public float postSpawnTime = 2f;
    public float turnSpeed = 4f;

    private State state;
    
    public GameObject sprite;

    private RigidbodyController controller;
    private NormalPathFinder pathFinder;

    public new Animation animation;
    public AnimationClip[] idleAnimations;
    public AnimationClip[] walkAnimations;
    public AnimationClip[] summoningAnimations;
    public AnimationClip[] postSummonAnimations;

    private float spawnDelay;

    public ParticleSystem summoningParticles;

    public GameObject spawnPrefab;
    
    private bool hasSpawned;

    private float stateTimer;

    /// <summary>
    /// Current facing yaw in radians, kept between 0 and 2π and applied to the animation object's
    /// transform, not to this object.
    /// </summary>
    private float rotation;

    private float idleTimer;
    
    void Awake()
    {
        spawnDelay = Random.Range(minSpawnDelay, maxSpawnDelay);

        controller = GetComponent<RigidbodyController>();
        pathFinder = GetComponent<NormalPathFinder>();
        // Repaths only when the distance to the player is off by more than goalDistanceTolerance,
        // aiming for the point goalDistance from the player on the current line, snapped to the
        // nav mesh within 10 units: with the defaults, 55 away repaths to 40, while 43 away does
        // nothing.
        pathFinder.Repath = () =>
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                Vector3 difference = transform.position - player.transform.position;
                float distance = difference.magnitude;
                if (Mathf.Abs(distance - goalDistance) > goalDistanceTolerance)
                {
                    difference /= distance;
                    Vector3 closest = player.transform.position + difference * goalDistance;
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(closest, out hit, 10f, 1))
                        pathFinder.Go(hit.position);
                }
            }
        };

        var health = GetComponent<EnemyHealth>();
        // Incoming damage is zeroed while summoning and doubled during PostSpawn.
        health.AddFilter((float damage) =>
        {
            if (state == State.Spawning)
                return 0;
            else if (state == State.PostSpawn)
                return damage * 2;
            else
                return damage;
        });
        // A death in PostSpawn, or before the first summon has completed, counts toward the
        // matching quest; PostSpawn takes precedence.
        health.Died += () =>
        {
            if (state == State.PostSpawn) {
                Quests.Add("huntervulnerable", 1);
			} else if (!hasSpawned) {
                Quests.Add("hunterbeforesummon", 1);
			}
    	};
    
        foreach (AnimationState state in animation)
        {
            if (summoningAnimations.Select(x => x.name).Contains(state.name))
                state.speed = idleTimerThreshold;
        }
    }

    private void changeState(State s)
    {
        if (s != state)
        {
            // Only Normal uses Target mode and path finding; both summoning states use
            // GoAndLookForward with the path finder off.
            controller.mode = s == State.Normal ? RigidbodyController.Mode.Target : RigidbodyController.Mode.GoAndLookForward;
            controller.enabled = true;
            pathFinder.enabled = s == State.Normal;
            stateTimer = 0;
            if (s == State.Normal)
            {
                spawnDelay = Random.Range(minSpawnDelay, maxSpawnDelay);
                summoningParticles.Stop();
            }
            else if (s == State.Spawning)
            {
                Wwise.Event(AK.EVENTS.PLAY_HUNTER_SUMMON_LOOP, gameObject);
                animation.Stop();
                animation.Play(summoningAnimations[Random.Range(0, summoningAnimations.Length)].name);
                summoningParticles.Play();
            }
            else if (s == State.PostSpawn)
            {
                Wwise.Event(AK.EVENTS.PLAY_HUNTER_SUMMON_COMPLETE, gameObject);
                animation.Stop();
                animation.Play(postSummonAnimations[Random.Range(0, postSummonAnimations.Length)].name);
                summoningParticles.Stop();

                // Each minion gets a random horizontal direction at exactly spawnRadius, made by
                // flattening a random unit-sphere point and rescaling it.
                for (int i = 0; i < spawnCount; i++)
                {
                    Vector3 pos = Random.onUnitSphere;
                    pos.y = 0;
                    pos.Normalize();
                    pos *= spawnRadius;
                    Instantiate(spawnPrefab, transform.position + pos, Quaternion.identity);
                }

                hasSpawned = true;
            }
            state = s;
        }
    }

    void Update()
    {
        stateTimer += Time.deltaTime;
        if (state == State.Normal)
        {
            if (stateTimer > spawnDelay)
            {
                changeState(State.Spawning);
                return;
            }

            // The idle timer grows only while the controller is out of Target mode, so brief stops
            // still show walk clips.
            if (controller.mode == RigidbodyController.Mode.Target)
                idleTimer = 0;
            else
                idleTimer += Time.deltaTime;
            
            // animation
            AnimationClip[] clips;
            if (idleTimer < idleTimerThreshold)
            {
                Vector3 dir = controller.target - transform.position;
                dir.y = 0;
                // Yaw of the target direction measured from +Z toward +X, matching Unity's Y
                // rotation: a target along +X gives π/2, which is 90 degrees.
                float angle = -Mathf.Atan2(dir.z, dir.x) + Mathf.PI / 2f;
                
                // Move the target angle to within π of the current rotation so the turn takes the
                // short way: with rotation 0.1 and target 6.2, the target becomes about -0.08 and
                // the yaw decreases.
                angle = angle.ClosestAngle(rotation);
                
                float newRotation;
                // Step by at most turnSpeed radians per second without overshooting the target.
                if (angle > rotation)
                    newRotation = Mathf.Min(rotation + turnSpeed * Time.deltaTime, angle);
                else
                    newRotation = Mathf.Max(rotation - turnSpeed * Time.deltaTime, angle);
            
                rotation = newRotation.ToAngleRange();
                animation.transform.rotation = Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0);
                clips = walkAnimations;
            }
            else
            {
                clips = idleAnimations;
            }
            
            bool anyPlaying = false;
            foreach (var clip in clips)
            {
                if (animation.IsPlaying(clip.name))
                {
                    anyPlaying = true;
                    break;
                }
            }
            
            // A random clip from the current set starts only when none of that set is playing, so
            // clips run to their end, and a change of set takes effect at once.
            if (!anyPlaying)
            {
                animation.Stop();
                animation.Play(clips[Random.Range(0, clips.Length)].name);
            }
            
            // After minSpawnDelay seconds in Normal, a player closer than spawnTriggerRadius
            // starts the summon early.
            if (stateTimer > minSpawnDelay)
            {
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player != null)
                {
                    if ((transform.position - player.transform.position).magnitude < spawnTriggerRadius)
                        changeState(State.Spawning);
                }
            }
        }
        else if (state == State.Spawning)
        {
            if (stateTimer > spawnTime)
                changeState(State.PostSpawn);
        }
        else if (state == State.PostSpawn)
        {
            if (stateTimer > postSpawnTime)
                changeState(State.Normal);
        }
    }

    private enum State
    {
        Normal,
        Spawning,
        PostSpawn,
    }
}
