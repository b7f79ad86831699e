/*
 * Creates one copy of each listed prefab 10 units in front of the camera, tagged "Preload", then
 * destroys them all at the end of that frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Preloader : MonoBehaviour {
	public GameObject[] prefabs;

	void Awake() {
		StartCoroutine(Go());
	}

	public IEnumerator Go() {
		Vector3 spawnPos = Camera.main.transform.position + Camera.main.transform.forward * 10f;
		var spawns = new List<GameObject>(prefabs.Length);
		foreach (var prefab in prefabs) {
			var spawn = Instantiate(prefab, spawnPos, Quaternion.identity) as GameObject;
			spawn.tag = "Preload";
			spawns.Add(spawn);
		}

		// Waiting for the end of the frame lets the copies exist through one full frame before
		// they are destroyed.
		yield return new WaitForEndOfFrame();

		foreach (var spawn in spawns) {
			Destroy(spawn);
		}
	}
}
