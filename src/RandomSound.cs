/*
 * Plays a Wwise event repeatedly at random intervals; Start backdates the first timer by part of
 * the interval so copies do not fire together.
 */
using UnityEngine;

public class RandomSound : MonoBehaviour {
	public string wwiseEvent;
	public float minInterval;
	public float maxInterval;
	private float lastSound;
	private float interval;

	void Start () {
		interval = Random.Range(minInterval, maxInterval);
		lastSound = Time.time - Random.Range(0, interval);
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.time - lastSound > interval) {
			lastSound = Time.time;
			interval = Random.Range(minInterval, maxInterval);
			Wwise.Event(wwiseEvent, gameObject);
		}
	}
}
