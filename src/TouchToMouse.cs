/*
 * Casts a ray from the main camera through the mouse position and sends OnMouseDown to the hit
 * object for each touch that has just begun.
 */
using UnityEngine;

public class TouchToMouse : MonoBehaviour {
	void Update()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		foreach (Touch touch in Input.touches) {
			RaycastHit hit;
			if (!Physics.Raycast(ray, out hit))
				continue;
			if (touch.phase == TouchPhase.Began)
				hit.transform.gameObject.SendMessage("OnMouseDown");
		}
	}
}
