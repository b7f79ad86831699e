/*
 * Each frame, lists the touches no InputProxy has claimed. It then refreshes every claimed
 * location from the live touches, marking vanished fingers Ended and releasing their claims.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class GlobalInputProxy : MonoBehaviour {
	static Dictionary<int,InputProxy> claims = new Dictionary<int, InputProxy>();

	public static List<InputProxy.Location> Unclaimed = new List<InputProxy.Location>();
	public static IEnumerable<InputProxy.Location> UnclaimedNew { get { return Unclaimed.Where(x => x.phase == TouchPhase.Began); } }

	static List<InputProxy> cachedClaims = new List<InputProxy>();

	void Start(){
		Input.multiTouchEnabled = true;
	}

	void Update(){
		Unclaimed.Clear ();
		for(int i=0; i<Input.touchCount; i++){
			Touch t = Input.touches[i];
			if(!claims.ContainsKey(t.fingerId)){
				Unclaimed.Add(new InputProxy.Location{ id = t.fingerId, phase = t.phase, position = t.position});
			}
		}
		//we're doing this to prevent an error when an item removes itself from the claims...
		//our select and shoot panes do this
		foreach(var x in claims.Values){
			cachedClaims.Add(x);
		}
		foreach(var p in cachedClaims){
			// Walking backwards with the index clamped to the current count keeps i in range after
			// RemoveAt.
			for(int i=p.Claimed.Count-1; i>=0; i = Math.Min(i - 1, p.Claimed.Count - 1)){
				var c = p.Claimed[i];
				var found = false;
				for(int j=0; j<Input.touchCount; j++){
					var t = Input.touches[j];
					if(t.fingerId == c.id){
						found = true;
						c.position = t.position;
						c.phase = t.phase;
						break;
					}
				}
				if(!found){
					c.phase = TouchPhase.Ended;
					p.Claimed.RemoveAt(i);
					claims.Remove(c.id);
				}
			}
		}
		cachedClaims.Clear();
	}

	public static void Claim(InputProxy.Location l, InputProxy p){
		Unclaimed.Remove(l);
		// Dictionary.Add throws if the finger is already claimed, so each touch has one owner.
		claims.Add (l.id, p);
	}
}
