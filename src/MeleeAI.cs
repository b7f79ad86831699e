/*
 * Drives a melee enemy through four states: idle, chasing, attacking and a short pause after an
 * attack. The PathFinder calls the Repath delegate set up in Awake, which picks Idle, Chase or
 * Attack from whether the player exists and is alive, how far away they are and whether the model
 * faces them. changeState is where entering a state resets the state timer, enables path following
 * only for Chase, picks a random attack and sets the RigidbodyController mode. Update advances the
 * timer; in Attack it triggers the sound and each hit as the timer crosses their times, and in
 * Chase and Idle it turns the model toward the controller's target and keeps idle or walk clips
 * playing.
 */
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(PathFinder))]
[RequireComponent(typeof(RigidbodyController))]
public class MeleeAI : MonoBehaviour
{
    /// <summary>
    /// Attack moves to PostAttack once the timer passes the attack's last damage time, and
    /// PostAttack returns to Chase after the attack's postDelay.
    /// </summary>
    private enum State
    {
        Idle,
        Chase,
        Attack,
        PostAttack,
    }

    public float aggroRadius = 12;
	public float attackRadius = 12;
	public float turnSpeed = 4;
    /// <summary>
    /// Serves as the seconds a non-Target controller mode is tolerated before turning and walk
    /// clips stop, and also as the upward component of the knockback direction in damage.
    /// </summary>
    const float idleTimerThreshold = 0.25f;

    State state;
    MeleeAI.Attack currentAttack;
    RigidbodyController controller;
    PathFinder pathFinder;
    EnemyHealth enemyHealth;
    /// <summary>
    /// stateTimer counts seconds since the last state change; rotation is the yaw in radians
    /// applied to the animation transform; idleTimer counts seconds the controller has spent
    /// outside Target mode.
    /// </summary>
    float stateTimer, rotation, idleTimer;

    void Awake()
    {
        controller = GetComponent<RigidbodyController>();

		pathFinder = GetComponent<PathFinder>();
        // Leaving Chase disables the PathFinder, so once a state change has happened this delegate
        // only runs while chasing.
        pathFinder.Repath = () =>
        {
            var player = GameObject.FindGameObjectWithTag("Player");
            // A player with zero health is treated the same as no player.
            if (player == null || player.GetComponent<PlayerHealth>().value == 0)
            {
                changeState(State.Idle);
            }
            else
            {
                // Chase is entered first even when an attack follows, so an attack always comes
                // from Chase and changeState then turns path finding off again.
                changeState(State.Chase);

                var toPlayer = player.transform.position - transform.position;
                if (toPlayer.magnitude < attackRadius)
                {
                    // Height is dropped so the facing test is horizontal; with an aggroMinDot of
                    // 0.7, for example, the player must be within about 45 degrees of the model's
                    // forward.
                    toPlayer.y = 0;
                    toPlayer.Normalize();
                    if (Vector3.Dot(toPlayer, animation.transform.forward) > aggroMinDot)
                    {
                        changeState(State.Attack);
                    }
                }
                else
                {
                    // Only an out-of-range player triggers a new path; a player in range but not
                    // faced leaves the controller's current target unchanged.
                    pathFinder.Go(player.transform.position);
                }
            }
        };

        enemyHealth = gameObject.GetComponentInChildren<EnemyHealth>();
        // Damage taken while attacking is doubled, e.g. 0.5 becomes 1.
        enemyHealth.AddFilter(damage =>
        {
            if (state == State.Attack)
            {
                return damage * 2;
            }
            return damage;
        });

        // A death during an attack counts toward the "attacktiming" quest for this enemy's type.
        enemyHealth.Died += () =>
        {
            if (state == State.Attack)
            {
                var type = enemyHealth.type;
                Quests.Add("attacktiming", 1, type);
            }
        };

        animation.CrossFade(idleAnimations[UnityEngine.Random.Range(0, idleAnimations.Length)].name);
    }

    /// <summary>
    /// Calling with the current state does nothing, so the timer and the chosen attack are not
    /// reset mid-state.
    /// </summary>
    void changeState(State s)
    {
        if (s != state)
        {
            stateTimer = 0;
            pathFinder.enabled = s == State.Chase;
            if (s == State.Attack)
            {
                currentAttack = attacks[UnityEngine.Random.Range(0, attacks.Length)];
                animation.CrossFade(currentAttack.animation.name);
            }
            // Attacks with a positive moveSpeed lunge along the facing held at the moment of
            // entry; otherwise Chase uses Target mode and every other state stops.
            if (s == State.Attack && currentAttack.moveSpeed > 0)
            {
                controller.mode = RigidbodyController.Mode.Velocity;
                controller.goalVelocity = animation.transform.forward * currentAttack.moveSpeed;
            }
            else
            {
                controller.mode = s == State.Chase ? RigidbodyController.Mode.Target : RigidbodyController.Mode.Stop;
            }
            if (s == State.Chase)
            {
                // Makes the PathFinder call Repath on its next Update instead of waiting up to a
                // full repath interval.
                pathFinder.ScheduleImmediateRepath();
            }
            state = s;
        }
    }

    /// <summary>
    /// Hits one object with the current attack if it is within reach and inside the attack's facing
    /// cone. Reach is measured to the edge of its horizontal bounds: half the horizontal bounds
    /// diagonal is subtracted, so a 2 by 2 object centred 13 units away counts as about 11.6 away
    /// and is hit with an attackRadius of 12.
    /// </summary>
    void damage(GameObject entity, bool addForceToSelf)
    {
        var toEntity = entity.transform.position - transform.position;
        var size = entity.GetComponent<Collider>().bounds.size;
        size.y = 0;
        var distanceToEntity = toEntity.magnitude - (size.magnitude * 0.5f);
        if (distanceToEntity < attackRadius)
        {
            var dir = toEntity;
            dir.y = 0;
            dir.Normalize();
            if (Vector3.Dot(animation.transform.forward, dir) > currentAttack.minDot)
            {
                // The push direction gets an upward component of 0.25 before it is applied.
                dir.y = idleTimerThreshold;
                var playerHealth = entity.GetComponent<PlayerHealth>();
                if (playerHealth != null)
                {
                    playerHealth.Damage(currentAttack.damage);
                }
                var nudgeEntityTransform = true;
                // Enemies and destructibles are only affected by attacks flagged for destruction;
                // the player is damaged by any attack that connects.
                if (currentAttack.destruction)
                {
                    var entityEnemyHealth = entity.GetComponentInChildren<EnemyHealth>();
                    if (entityEnemyHealth != null)
                    {
                        entityEnemyHealth.Damage(currentAttack.damage);
                    }
                    else
                    {
                        var destructible = entity.GetComponent<Destructible>();
                        if (destructible != null)
                        {
                            destructible.Destroy();
                            // A destroyed destructible is not pushed afterwards.
                            nudgeEntityTransform = false;
                        }
                    }
                }
                if (nudgeEntityTransform)
                {
                    // The target's root is both moved directly by the direction vector and given
                    // an impulse scaled by knockBack, so the root needs a Rigidbody.
                    entity.transform.root.position += dir;
                    entity.transform.root.GetComponent<Rigidbody>().AddForce(dir * currentAttack.knockBack, ForceMode.Impulse);
                    if (addForceToSelf)
                    {
                        // The attacker recoils half as far horizontally with a fixed lift: a push
                        // direction of (1, 0.25, 0) becomes (-0.5, 0.5, 0).
                        dir *= -0.5f;
                        dir.y = 0.5f;
                        transform.position += dir;
                        GetComponent<Rigidbody>().AddForce(dir * currentAttack.knockBack, ForceMode.Impulse);
                    }
                }
            }
        }
    }

    void Update()
	{
        // Comparing the previous and new timer against each event time fires every sound and hit
        // exactly once as the timer crosses it, whatever the frame rate; with a hit at 0.4 s and
        // frames at 0.35 and 0.42, it fires on the second frame only.
        var lastStateTimer = stateTimer;
        stateTimer += Time.deltaTime;
        switch (state)
        {
            case State.Attack:
                if (lastStateTimer <= currentAttack.wwiseDelay && stateTimer > currentAttack.wwiseDelay)
                {
                    Wwise.Event(currentAttack.wwiseEvent, gameObject);
                }
                for (var i = 0; i < currentAttack.damages.Length; i++)
                {
                    var damageTime = currentAttack.damages[i];
                    if (lastStateTimer <= damageTime && stateTimer > damageTime)
                    {
                        var player = GameObject.FindGameObjectWithTag("Player");
                        if (player != null)
                        {
                            damage(player, true);
                        }
                        if (currentAttack.destruction)
                        {
                            // Iterating from the end keeps the loops valid if damage removes
                            // entries from these lists.
                            for (var j = EnemyHealth.Enemies.Count - 1; j >= 0; j--)
                            {
                                var enemyHealth = EnemyHealth.Enemies[j];
                                if (enemyHealth != this.enemyHealth)
                                {
                                    damage(enemyHealth.gameObject, false);
                                }
                            }
                            for (var j = Destructible.All.Count - 1; j >= 0; j--)
                            {
                                var destructible = Destructible.All[j];
                                damage(destructible.gameObject, false);
                            }
                        }
                    }
                }
                // Last requires the attack to list at least one damage time; an empty array throws
                // here.
                if (stateTimer > currentAttack.damages.Last())
                {
                    changeState(State.PostAttack);
                }
                break;
            case State.PostAttack:
                if (stateTimer > currentAttack.postDelay)
                {
                    changeState(State.Chase);
                }
                break;
            case State.Chase:
            case State.Idle:
                // Turning and walk clips continue only while the controller has been in Target
                // mode within the last 0.25 seconds.
                if (controller.mode == RigidbodyController.Mode.Target)
                {
                    idleTimer = 0;
                }
                else
                {
                    idleTimer += Time.deltaTime;
                }
                var animations = idleAnimations;
                if (idleTimer < idleTimerThreshold)
                {
                    var toTarget = controller.target - transform.position;
                    // Converts the direction to a yaw where 0 faces +z: a target along +x gives
                    // atan2(0, 1) = 0, so the yaw is π/2, which is 90 degrees and faces +x.
                    var rotationTarget = -Mathf.Atan2(toTarget.z, toTarget.x) + Mathf.PI * 0.5f;
                    rotationTarget = AngleTools.ClosestAngle(rotationTarget, rotation);
                    float newRotation;
                    // Turning is capped at turnSpeed radians per second and stops exactly on the
                    // target angle instead of overshooting.
                    if (rotationTarget > rotation)
                    {
                        newRotation = Mathf.Min(rotation + turnSpeed * Time.deltaTime, rotationTarget);
                    }
                    else
                    {
                        newRotation = Mathf.Max(rotation - turnSpeed * Time.deltaTime, rotationTarget);
                    }
                    rotation = AngleTools.ToAngleRange(newRotation);
                    animation.transform.rotation = Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0);
                    animations = walkAnimations;
                }
                // A new random clip starts only when none of the current set is playing, so a clip
                // is never cut off by its own set.
                var anyPlaying = false;
                foreach (var animation in animations)
                {
                    if (this.animation.IsPlaying(animation.name))
                    {
                        anyPlaying = true;
                        break;
                    }
                }
                if (!anyPlaying)
                {
                    this.animation.CrossFade(animations[UnityEngine.Random.Range(0, animations.Length)].name);
                }
                break;
        }
    }

    /// <summary>
    /// Snaps the facing to the target with no turn-rate limit and updates rotation so later turning
    /// continues from the new yaw.
    /// </summary>
    public void LookAtImmediate(Vector3 target)
    {
        var toTarget = target - transform.position;
        var rotationTarget = -Mathf.Atan2(toTarget.z, toTarget.x) + Mathf.PI * 0.5f;
        rotation = AngleTools.ToAngleRange(rotationTarget);
        animation.transform.rotation = Quaternion.Euler(0, rotation * Mathf.Rad2Deg, 0);
    }

    /// <summary>
    /// damages holds times in seconds after entering Attack at which hits land, minDot is the
    /// facing cone for hits, wwiseDelay is when the sound plays, postDelay is the pause before
    /// chasing again, and knockBack scales the push impulse.
    /// </summary>
    [Serializable]
    public class Attack
    {
        public AnimationClip animation;
        public float moveSpeed;
        public float[] damages;
        public bool destruction;
        public float minDot;
        public string wwiseEvent;
        public float wwiseDelay;
        public float postDelay = 0.5f;
        public float damage = 0.5f;
        public float knockBack = 2;
    }

    public Animation animation;
    public AnimationClip[] idleAnimations;
    public AnimationClip[] walkAnimations;
    /// <summary>
    /// Facing threshold Repath uses before starting an attack.
    /// </summary>
    public float aggroMinDot;
    public Attack[] attacks;
}
