/*
 * Moves the main camera each LateUpdate toward a point ahead of the player along its lead, plus a
 * fixed offset. When enemies are near, a quarter of that target's weight goes to their average
 * position. The camera position eases toward the target, and the static Shake adds a short
 * vertical wobble that fades out.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
	const float smartCameraDetectionRadius = 70f;

	public float
		leadAhead = 10f,
		decay = 2f;
	public Vector3
		offset = new Vector3(-30, 40, -30);
	Vector3
		target,
		current;
	Transform
		cameraTransform;
	
	static float
		shakeAmount = 0f;
	
	public static void Shake()
	{
		shakeAmount = 1f;
	}

	void Start()
	{
		cameraTransform = Camera.main.transform;
		target = cameraTransform.position;
		current = cameraTransform.position;
	}
	
	void LateUpdate()
	{
		// If no object tagged Player exists, the last target is kept and the camera keeps easing
		// toward it.
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		
		if (player != null) {
			Vector3 lead = player.GetComponent<Player>().lead;
			lead.y = 0;

			Vector3 offsetTargeting = player.transform.position + lead * leadAhead;
			
			Vector3 enemyCenter = new Vector3();
			int ourEnemies = 0;
			foreach (EnemyHealth enemy in EnemyHealth.Enemies) {
				// An enemy counts if it lies within 70 units plus the diagonal of its collider
				// bounds.
				if ((enemy.transform.position - player.transform.position).magnitude <
					(smartCameraDetectionRadius + enemy.GetComponent<Collider>().bounds.size.magnitude)) {
					enemyCenter += enemy.transform.position;
					++ourEnemies;
				}
			}
			
			Vector3 newTarget;
			if (ourEnemies > 0) {
				enemyCenter /= ourEnemies;
				newTarget = 0.25f * enemyCenter + 0.75f * offsetTargeting;
			} else {
				newTarget = offsetTargeting;
			}
			
			newTarget += offset;
			
			target = newTarget;
		}

		// Each frame closes a decay times delta-time share of the gap; at 60 fps with decay 2 that
		// is about 3.3% per frame.
		current += (target - current) * decay * Time.deltaTime;

		float offsetY;
		if (shakeAmount > 0f) {
			// Shake starts at 1 and falls by 2 per second, so it lasts 0.5 s with a peak swing of
			// 2 units.
			shakeAmount -= Time.deltaTime * 2f;
			offsetY = Mathf.Sin(Time.time * 30f) * shakeAmount * 2f;
		} else {
			offsetY = 0;
		}
		cameraTransform.position = current + new Vector3(0, offsetY, 0);
	}
}
