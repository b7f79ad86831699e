/*
 * Steers a Rigidbody over walkable ground: each Update picks a horizontal target velocity by mode,
 * turns it into a smoothed, clamped acceleration, and handleMovement applies it only when ground
 * found by a downward raycast is close enough. The raycast runs at most every 0.1 s and is cached,
 * and changing mode forces a fresh one. hasTraction reports whether the last frame's force was
 * applied; Target and GoAndLookForward fall back to Stop when traction is lost or the target is
 * within one unit.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using UnityEngine;

public class RigidbodyController : MonoBehaviour
{
    public float hoverHeight;
    public float maxSpeed = 2f;
    public float maxAcceleration = 0.5f;
    private Vector3 lastAcceleration;
    private float lastGroundHeight;
    private bool lastFoundGround;
    private Vector3 lastGroundNormal;
    private float lastRaycast;
    private Mode _mode;
    [HideInInspector]
    public Vector3 target;
    [HideInInspector]
    public Vector3 goalVelocity;
    public float groundGlueDistance = 20f;
    private const int walkableMask = 0x4000;
    private const float onGroundThreshold = 16f;
    public float minGroundDot = 0.5f;
    private const float groundRaycastDistance = 40f;
    private const float raycastInterval = 0.1f;
    private const float maxVerticalClimbRate = 1f;

    private Vector3 accelerationForTargetVelocity(Vector3 targetVelocity)
    {
        Vector3 vector = this.GetComponent<Rigidbody>().velocity;
        Vector3 vector2 = targetVelocity - vector;
        // With the default maxAcceleration the per-axis limit is 5, e.g. a difference (8, 0, −2)
        // clamps to (5, 0, −2); the result then moves 90% of the way from the previous
        // acceleration, giving (4.5, 0, −1.8) from zero.
        float c = maxAcceleration / raycastInterval;
        vector2.x = Mathf.Clamp(vector2.x, -c, c);
        vector2.z = Mathf.Clamp(vector2.z, -c, c);
        vector2.y = 0f;
        this.lastAcceleration += (vector2 - this.lastAcceleration) * 0.9f;
        return this.lastAcceleration;
    }

    private void Awake()
    {
        // Delays the first raycast by 0.1–0.2 s, randomised so instances raycast on different
        // frames.
        this.lastRaycast = Time.time + 0.1f + UnityEngine.Random.Range(0f, 0.1f);
    }

    private bool handleMovement(Vector3 force)
    {
        if (Time.time - this.lastRaycast > 0.1f)
        {
            this.lastRaycast = Time.time;
            RaycastHit hit;
            const int walkableMask = 0x4000;
            const float groundRaycastDistance = 40f;
            bool foundHit = Physics.Raycast(this.transform.position, -Vector3.up, out hit, groundRaycastDistance, walkableMask);
            this.lastFoundGround = foundHit;
            if (foundHit)
            {
                this.lastGroundHeight = hit.point.y;
                this.lastGroundNormal = hit.normal;
            }
        }
        if (this.lastFoundGround)
        {
            bool didApply = false;
            // Height of the collider's bottom above the cached ground point, taking position as
            // the collider's vertical centre.
            float distanceFromGround = this.transform.position.y - this.GetComponent<Collider>().bounds.size.y * 0.5f - this.lastGroundHeight;
            if (this.hoverHeight > 0f && distanceFromGround < this.hoverHeight)
            {
                Vector3 v = this.transform.position;
                const float maxVerticalClimbRate = 1f;
                // Lifts by at most one unit per second and caps falling speed at 10.
                v.y += Mathf.Min(this.hoverHeight - distanceFromGround, maxVerticalClimbRate * Time.deltaTime);
                this.transform.position = v;
                v = this.GetComponent<Rigidbody>().velocity;
                if (v.y < -10f)
                {
                    v.y = -10f;
                    this.GetComponent<Rigidbody>().velocity = v;
                }
            }

            // Within 16 units the force is added; beyond groundGlueDistance the body is snapped
            // down to that height with no upward velocity; in between nothing is applied and the
            // method returns false.
            if (distanceFromGround < onGroundThreshold)
            {
                Vector3 v = this.GetComponent<Rigidbody>().velocity + force;
                // On a slope steeper than minGroundDot allows, horizontal velocity into the slope
                // is dropped while sideways and outward motion stays, e.g. normal (1, ·, 0) and
                // velocity (−3, 0, 2) give (0, 0, 2).
                if (this.lastGroundNormal.y < this.minGroundDot)
                {
                    Vector3 ground = this.lastGroundNormal;
                    ground.y = 0f;
                    ground.Normalize();
                    Vector3 sideways = Vector3.Cross(ground, Vector3.up);
                    Vector3 horizontalProject = v;
                    horizontalProject.y = 0f;
                    float horizontalDot = Vector3.Dot(horizontalProject, ground);
                    float horizontalSidewaysDot = Vector3.Dot(horizontalProject, sideways);
                    Vector3 horizontalForce = sideways * horizontalSidewaysDot + ground * Mathf.Max(0f, horizontalDot);
                    v.x = horizontalForce.x;
                    v.z = horizontalForce.z;
                }
                this.GetComponent<Rigidbody>().velocity = v;
                didApply = true;
            }
            else if (distanceFromGround > this.groundGlueDistance)
            {
                Vector3 v = this.GetComponent<Rigidbody>().velocity;
                v.y = Mathf.Min(v.y, 0f);
                this.GetComponent<Rigidbody>().velocity = v;
                v = this.transform.position;
                v.y = this.lastGroundHeight + this.groundGlueDistance + this.GetComponent<Collider>().bounds.size.y * 0.5f;
                this.transform.position = v;
            }
            return didApply;
        }
        return false;
    }

    private void Update()
    {
        switch (this.mode)
        {
            case Mode.Target:
            case Mode.GoAndLookForward:
                {
                    // Only horizontal distance counts; within one unit the controller stops.
                    Vector3 targetVector = this.target - this.transform.position;
                    targetVector.y = 0f;
                    float mag = targetVector.magnitude;
                    if (mag > 0f) targetVector /= mag;
                    if (mag > 1f)
                    {
                        targetVector *= maxSpeed;
                        this.hasTraction = this.handleMovement(this.accelerationForTargetVelocity(targetVector));
                        if (!this.hasTraction)
                            this.mode = Mode.Stop;
                    }
                    else
                        this.mode = Mode.Stop;
                    break;
                }
            case Mode.Velocity:
                {
                    Vector3 target = this.goalVelocity;
                    target.y = 0f;
                    this.hasTraction = this.handleMovement(this.accelerationForTargetVelocity(target));
                    break;
                }
            case Mode.Stop:
                {
                    Vector3 v = this.GetComponent<Rigidbody>().velocity;
                    v.y = 0f;
                    // Applies −0.9 of the horizontal velocity, removing most of it each frame
                    // while grounded.
                    this.hasTraction = this.handleMovement((v *= -0.9f));
                    break;
                }
        }
    }

    public bool hasTraction
    {
        get;
        private set;
    }

    [HideInInspector]
    public Mode mode
    {
        get
        {
            return this._mode;
        }
        set
        {
            // Only an actual change resets lastRaycast, so the next handleMovement raycasts at
            // once.
            if (value != this._mode)
            {
                this.lastRaycast = 0f;
                this._mode = value;
            }
        }
    }

    public enum Mode
    {
        Stop,
        Target,
        Velocity,
        GoAndLookForward
    }
}
