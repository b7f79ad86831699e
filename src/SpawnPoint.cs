/*
 * Marks a spawn location and the radius that spawns scatter within.
 */
using UnityEngine;

public class SpawnPoint : MonoBehaviour {

	public float radius = 15;

	public Vector3 position {
		get {
			return transform.position;
		}
	}

}
