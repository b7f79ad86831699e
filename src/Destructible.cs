/*
 * Keeps a static registry of live destructibles, added in Awake and removed in OnDestroy. Destroy
 * plays a sound, removes the object and spawns particles where it stood.
 */
using UnityEngine;
using System.Collections.Generic;

public class Destructible : MonoBehaviour {
	public static List<Destructible> All = new List<Destructible>();

	public GameObject particles;

	void Awake(){
		All.Add(this);
	}

	void OnDestroy(){
		All.Remove(this);
	}

	public void Destroy(){
		Wwise.Event (AK.EVENTS.PLAY_OBSTACLEDESTROY, gameObject);
		Destroy(gameObject);
		if(particles != null){
			GameObject p = (GameObject)Instantiate(particles);
			p.transform.position = transform.position;
		}
	}
}
