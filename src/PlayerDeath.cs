using UnityEngine;

/// <summary>
/// Ends a game: once the last wave is won, or the player has died, it shows the outcome, posts the
/// game-over music and after returnDelay seconds goes back to the main menu.
/// </summary>
public class PlayerDeath : MonoBehaviour
{
	const float returnDelay = 5f;

	public string mainMenuLevel;
	public GUISkin skin;

	string outcome;
	float timer;

	public void Won()
	{
		end("You survived!");
	}

	void end(string text)
	{
		// Only the first outcome counts.
		if (outcome == null) {
			outcome = text;
			Wwise.Event(AK.EVENTS.PLAY_MUS_GAMEOVER, gameObject);
		}
	}

	void Update()
	{
		if (outcome == null) {
			// Player.Die disables every script on the player, PlayerHealth included.
			GameObject player = GameObject.FindGameObjectWithTag("Player");
			if (player != null) {
				PlayerHealth health = player.GetComponent<PlayerHealth>();
				if (health.value == 0 && !health.enabled) {
					end("Game over");
					// Either speaker delivers the line, as with the wave-start lines.
					if (Random.Range(0, 2) == 0) {
						Wwise.Event(AK.EVENTS.PLAY_DIA_GAMEOVER_SHINE, gameObject);
					} else {
						Wwise.Event(AK.EVENTS.PLAY_DIA_GAMEOVER_GHOST, gameObject);
					}
				}
			}
		} else {
			timer += Time.deltaTime;
			if (timer > returnDelay) {
				MapTransition.Go(mainMenuLevel);
			}
		}
	}

	void OnGUI()
	{
		if (outcome == null) return;

		GUI.skin = skin;
		GUIStyle style = GUI.skin.GetStyle("Label");
		style.alignment = TextAnchor.MiddleCenter;
		style.fontSize = (int)(72 * Init.retinaMultiplier);
		style.normal.textColor = Color.red;
		GUI.Label(new Rect(0, Screen.height * 0.3f, Screen.width, 100 * Init.retinaMultiplier), outcome, style);
	}
}
