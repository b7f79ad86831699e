/*
 * Start plays the jet sound. Spawn creates the player facing -135 degrees of yaw, and Done (which
 * needs Spawn first) plays dialogue on that player, shows the ghost UI and removes the spawner.
 */
using UnityEngine;

public class PlayerSpawn : MonoBehaviour
{
	public GameObject
		prefab;
	public Transform
		point;
	GameObject
		player;

	void Start()
	{
		Wwise.Event(AK.EVENTS.PLAY_JET, gameObject);
	}
	
	public void Spawn()
	{
		player = Instantiate(prefab, point.position, Quaternion.Euler(0, -135f, 0)) as GameObject;
	}
		
	public void Done()
	{
		Wwise.Event(AK.EVENTS.PLAY_DIA_GAMESTART_GHOST, player);
		UI.Instance.ShowGhost();
		Destroy(gameObject);
	}
}
