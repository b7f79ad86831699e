/*
 * Tracks objects the player can act on. Each instance sits in All from Awake until OnDestroy, and
 * its trigger collider sets tappable while a player-tagged object is inside. Query picks the
 * nearest enabled, tappable item from All. While tappable and not paused, OnGUI draws the prompt
 * above the item, and Interact and OnEnteredRange only raise events for listeners to handle.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(SphereCollider))]
public class InteractiveItem : MonoBehaviour {

	public static List<InteractiveItem> All = new List<InteractiveItem>();
	
	public delegate void InteractionHandler();
	public event InteractionHandler OnInteract;
	public event InteractionHandler OnEnteredRange;

	[HideInInspector]
	public bool tappable;
	public string prompt;
	public float hover = 20;
	public GUISkin skin;
	public System.Func<bool> unlocked;
	
	/// <summary>
	/// Scores each item by its distance from pos minus the diagonal of its collider bounds, so
	/// large items count as nearer. For example, an item 5 units away with a diagonal of 2 scores 3
	/// and is returned for radius 4. Only scores below radius qualify, and null comes back when
	/// none do.
	/// </summary>
	public static InteractiveItem Query (Vector3 pos, float radius) {
		float closestDistance = radius;
		InteractiveItem closest = null;
		foreach (InteractiveItem item in All) {
			if (item.enabled && item.tappable) {
				float d = (item.transform.position - pos).magnitude - item.GetComponent<Collider>().bounds.size.magnitude;
				if (d < closestDistance) {
					closestDistance = d;
					closest = item;
				}
			}
		}
		return closest;
	}

	public void Interact () {
		if (OnInteract != null) OnInteract();
	}

	void OnTriggerEnter (Collider other) {
		GameObject checkObject = other.gameObject;
		GameObject player = null;
		// Accepts the player object itself or a direct child of it.
		if (checkObject.tag == "Player") {
			player = checkObject;
		} else if (checkObject.transform.parent != null && checkObject.transform.parent.gameObject.tag == "Player") {
			player = checkObject.transform.parent.gameObject;
		}
		if (player != null) {
			tappable = true;
			if (OnEnteredRange != null) OnEnteredRange();
		}
	}

	void OnTriggerExit (Collider other) {
		GameObject checkObject = other.gameObject;
		GameObject player = null;
		if (checkObject.tag == "Player") {
			player = checkObject;
		} else if (checkObject.transform.parent != null && checkObject.transform.parent.gameObject.tag == "Player") {
			player = checkObject.transform.parent.gameObject;
		}
		if (player != null) {
			tappable = false;
		}
	}

	void OnGUI () {
		// A zero deltaTime means the game is paused, so the prompt hides.
		if (!tappable || Time.deltaTime <= 0) return;

		GUI.skin = skin;
		// This is the skin's shared Label style, so the edits below stay on it after this call.
		GUIStyle existing = GUI.skin.GetStyle("Label");
	
		existing.alignment = TextAnchor.UpperCenter;
		existing.fontSize = (int)(24 * Init.retinaMultiplier);
		// An unset unlocked delegate counts as unlocked; yellow marks unlocked and red marks
		// locked.
		bool isUnlocked = unlocked == null || unlocked();
		existing.normal.textColor = isUnlocked ? new Color(1, 1, 0) : Color.red;
	
		Vector2 playerScreenPos = (Vector2)Camera.main.WorldToScreenPoint(transform.position);
		Vector2 size = existing.CalcSize(new GUIContent(prompt));
		size.y = existing.fontSize;
		// GUI y runs down from the top while screen points run up, so y is flipped, and the prompt
		// sits hover scaled pixels above the item's projected centre.
		Rect r = new Rect(playerScreenPos.x - size.x * 0.5f, Screen.height - (playerScreenPos.y + size.y + hover * Init.retinaMultiplier), size.x, size.y);
	
		float b = 2 * Init.retinaMultiplier;
		Rect closeBg = new Rect(r.x - b, r.y - b, r.width + b * 2, r.height + b * 2);
		GUIBox.Draw(closeBg, new Color(0,0,0,0.5f));
		GUI.Label(r, prompt, existing);

		if (isUnlocked) {
			// interacting hint
			Texture texture = GUI.skin.GetStyle(Init.retina ? "arrow-hd" : "arrow").normal.background;
			// Each arrow sits half its width plus 40 to 60 scaled pixels from the centre and
			// swings with a period of about 0.31 s.
			float offset = texture.width * 0.5f + (50 + Mathf.Sin(Time.time * 20) * 10) * Init.retinaMultiplier;
			GUI.DrawTexture(new Rect(playerScreenPos.x - offset, Screen.height - (playerScreenPos.y + texture.height * 0.5f), texture.width, texture.height), texture);
			texture = GUI.skin.GetStyle(Init.retina ? "arrow2-hd" : "arrow2").normal.background;
			GUI.DrawTexture(new Rect(playerScreenPos.x + offset - texture.width, Screen.height - (playerScreenPos.y + texture.height * 0.5f), texture.width, texture.height), texture);
		}
	}

	void Awake () {
		InteractiveItem.All.Add(this);
	}

	void OnDestroy () {
		InteractiveItem.All.Remove(this);
	}
}
