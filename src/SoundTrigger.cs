/*
 * Posts the configured Wwise event on the object's root.
 */
using UnityEngine;

public class SoundTrigger : MonoBehaviour {

	public string wwiseEvent;

	public void TriggerSound () {
		Wwise.Event( wwiseEvent, transform.root.gameObject );
	}

}
