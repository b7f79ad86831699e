/*
 * Follows a NavMesh path by steering the RigidbodyController's target. Go computes a path to the
 * position and sets lastUpdate to 0 so the next Update acts immediately; otherwise every 0.1
 * seconds Update aims at the current corner, moves to the next corner when within 1 unit, and
 * sidesteps obstacles found by a raycast. Nothing runs in Velocity mode, including the base repath
 * timer.
 */
using UnityEngine;

public class NormalPathFinder : PathFinder
{
    const float interval = 0.1f;

    NavMeshPath path;
    int pathIndex;
    float lastUpdate;

    protected override void Awake()
    {
        base.Awake();

        path = new NavMeshPath();
        // The first update is delayed by 0.1 to 0.2 seconds, spread at random so many finders
        // don't update on the same frame.
        lastUpdate = Time.time + interval + UnityEngine.Random.Range(0, interval);
    }

    public override void Go(Vector3 pos)
    {
        path.ClearCorners();
        pathIndex = 0;
        NavMesh.CalculatePath(transform.position, pos, 255, path);
        lastUpdate = 0;
    }

    protected override void Update()
    {
        if (controller.mode == RigidbodyController.Mode.Velocity)
        {
            return;
        }

        base.Update();

        if (Time.time - lastUpdate > interval)
        {
            lastUpdate = Time.time;
            // With no usable path the controller is stopped.
            if (path == null || path.status == NavMeshPathStatus.PathInvalid || path.corners == null || path.corners.Length == 0)
            {
                controller.mode = RigidbodyController.Mode.Stop;
            }
            else
            {
                if (pathIndex < path.corners.Length)
                {
                    controller.mode = RigidbodyController.Mode.Target;

                    var target = path.corners[pathIndex];
                    target.y = 0;
                    var pos = transform.position;
                    pos.y = 0;
                    var toTarget = target - pos;
                    // At most one corner is advanced per update, and never past the last corner,
                    // so the final corner remains the target.
                    if (toTarget.magnitude < 1 && pathIndex < path.corners.Length - 1)
                    {
                        pathIndex++;
                        target = path.corners[pathIndex];
                        target.y = 0;
                        toTarget = target - pos;
                    }
                
                    RaycastHit hit;
                    // The ray starts at the bottom of the collider and reaches 1.25 times its
                    // diagonal. On a hit the target becomes a point 10 units along the wall: a
                    // normal of (0, 0, -1) crossed with up gives (1, 0, 0).
                    if (Physics.Raycast(new Ray(transform.position + new Vector3(0,GetComponent<Collider>().bounds.size.y * -0.5f,0), toTarget), out hit, GetComponent<Collider>().bounds.size.magnitude * 1.25f, obstacleMask))
                    {
                        var dir = hit.normal;
                        dir.y = 0;
                        toTarget = Vector3.Cross(dir, Vector3.up);
                        toTarget.Normalize();
                        target = transform.position + toTarget * 10;
                    }
                    controller.target = target;
                }
            }
        }
    }
}
