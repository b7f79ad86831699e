/*
 * Destroys its game object immediately once it drops below height -40.
 */
using UnityEngine;

public class DestroyOnFall : MonoBehaviour {

	void Update(){
		if(transform.position.y < -40){
			DestroyImmediate(gameObject);
		}
	}
}
