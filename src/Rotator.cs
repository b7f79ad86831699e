using UnityEngine;

public class Rotator : MonoBehaviour {
	public Vector3 start;
	public Vector3 speed;

	// Update is called once per frame
	void Update () {
		// speed is in radians per second, converted to the degrees Quaternion.Euler expects.
		var v = start + speed * Time.time * Mathf.Rad2Deg;
		transform.rotation = Quaternion.Euler(v);
	}
}
