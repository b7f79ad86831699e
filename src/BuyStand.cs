/*
 * Makes the interactive item a vending stand. Its prompt shows the cost, and it counts as unlocked
 * only while a Player-tagged object holds at least that much dosh. Interacting deducts the cost
 * and spawns the prefab.
 */
using UnityEngine;

[RequireComponent (typeof(InteractiveItem))]
public class BuyStand : MonoBehaviour {
	public GameObject prefab;
	public int cost;

	void Awake(){
		InteractiveItem i = GetComponent<InteractiveItem>();
		i.prompt = string.Format("· {0}",cost);
		i.unlocked = delegate {
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if(player != null && player.GetComponent<Player>().dosh >= cost){
				return true;
			}
			return false;
		};
		i.OnInteract += delegate {
			Player p = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
			if(p.dosh >= cost){
				Wwise.Event (AK.EVENTS.PLAY_PURCHASE_COMPLETE, gameObject);
				p.dosh -= cost;
				// The unit vector points from the stand to the player, so the item appears on the
				// player's side, half the collider's extent out. It is then thrown toward the
				// player at 10 units per second and interacted with at once.
				Vector3 v = Vector3.Normalize(p.transform.position - transform.position);
				GameObject go = (GameObject)Object.Instantiate(prefab, transform.position + v * (GetComponent<Collider>().bounds.extents.magnitude * 0.5f), transform.rotation);
				Rigidbody rb = go.GetComponent<Rigidbody>();
				if(rb != null){
					rb.velocity = v * 10;
				}
				InteractiveItem j = go.GetComponent<InteractiveItem>();
				if(j != null){
					j.Interact ();
				}
			}
		};
	}
}
