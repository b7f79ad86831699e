/*
 * Base path follower that calls the Repath delegate every repathInterval seconds unless the
 * controller is in Velocity mode; the default Go simply sets the controller's target and switches
 * it to Target mode.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(RigidbodyController))]
public class PathFinder : MonoBehaviour
{
    protected const int obstacleMask = 1 << 8;

    protected RigidbodyController controller;
    float repathTimer;

    public Action Repath;
    public float repathInterval = 0.5f;

    virtual protected void Awake()
    {
        controller = GetComponent<RigidbodyController>();
        // A random starting phase keeps instances from repathing on the same frame.
        repathTimer = UnityEngine.Random.Range(0, repathInterval);
    }

    public void ScheduleImmediateRepath()
    {
        // Pushing the timer past the interval makes the next Update call Repath.
        repathTimer = repathInterval + 1;
    }

    public virtual void Go(Vector3 pos)
    {
        controller.target = pos;
        controller.mode = RigidbodyController.Mode.Target;
    }

    virtual protected void Update()
    {
        if (controller.mode == RigidbodyController.Mode.Velocity)
        {
            return;
        }

        repathTimer += Time.deltaTime;
        if (repathTimer > repathInterval)
        {
            repathTimer = 0;
            if (Repath != null)
            {
                Repath();
            }
        }
    }
}
