/*
 * Replays the clip once it has stayed stopped for longer than delay seconds, then restarts the
 * wait.
 */
using UnityEngine;

public class LoopUnloopedAnimation : MonoBehaviour {

	public AnimationClip clip;
	public float delay;

	float time = 0;

	void Update () {
		if (!GetComponent<Animation>().IsPlaying(clip.name)) {
			time += Time.deltaTime;
			if (time > delay) {
				GetComponent<Animation>().Play(clip.name);
				time = 0;
			}
		}
	}
}
