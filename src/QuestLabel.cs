/*
 * Draws one quest as a centred on-screen label over a translucent box, with a progress bar along
 * its bottom edge and a colour that shows its state. Animated labels fade in, hold, then fade out,
 * and report themselves inactive once their timer passes six seconds so the owner can drop them.
 */
using UnityEngine;

public class QuestLabel {
	private const float fadeTime = 0.5f;
	private const float animationTime = 6;
	private static readonly float progressBarThickness = 2 * Init.retinaMultiplier;
	private bool animate;
	private float timer;
	private Quests.Config config;
	private string descriptionFormat;
	private Spawner spawner;

	public QuestLabel(Quests.Config config, string descriptionFormat, Spawner spawner, bool animate = false) {
		this.spawner = spawner;
		this.animate = animate;
		this.config = config;
		// The doubled braces survive this first Format as a literal "{3}", which Draw later fills
		// with minWave.
		if (this.config.minWave > 1)
			this.descriptionFormat = string.Format("{0} (wave {{3}}+)", descriptionFormat);
		else
			this.descriptionFormat = descriptionFormat;
	}
	public string Key {get {return config.key;}}
	public void Refresh() {
		// Sets the timer to fadeTime rather than zero, so a re-shown label jumps to full opacity
		// and restarts its hold without fading in again.
		timer = fadeTime;
	}
	public bool active {get {return !animate || timer < animationTime;}}
	public void Update(float dt) {
		if (animate)
			timer += Time.deltaTime;
	}
	public void Draw(int index) {
		Draw(new Vector2(Screen.width * 0.5f, Screen.height * 0.05f), index);
	}
	public void Draw(Vector2 basePos, int index) {
		var labelStyle = GUI.skin.GetStyle("Label");
		labelStyle.alignment = TextAnchor.MiddleCenter;
		labelStyle.fontSize = (int)(14 * Init.retinaMultiplier);

		float alpha;
		if (animate) {
			// Fade in over the first half second and out over the last, e.g. timer 0.25 gives
			// alpha 0.5 and timer 5.75 gives (6 - 5.75) / 0.5 = 0.5.
			if (timer < fadeTime)
				alpha = Mathf.Min(timer / fadeTime, 1);
			else
				alpha = Mathf.Clamp01((animationTime - timer) / fadeTime);
		} else
			alpha = 1;
					
		var padding = 2 * Init.retinaMultiplier;
		
		var width = 300 * Init.retinaMultiplier;
		var height = 38 * Init.retinaMultiplier;
		var count = Quests.GetCount(config.key);
		// Yellow once complete, red while the spawner's wave is below minWave, otherwise white.
		if (count == config.count)
			labelStyle.normal.textColor = new Color(1, 1, 0, alpha);
		else if (spawner != null && config.minWave > spawner.CurrentWave)
			labelStyle.normal.textColor = new Color(1, 0, 0, alpha);
		else
			labelStyle.normal.textColor = new Color(1, 1, 1, alpha);
		// Labels stack downward from one label-height below basePos, each slot height + 3 ×
		// padding further down.
		var rect = new Rect(basePos.x - width * 0.5f, basePos.y + height + (height + padding * 3) * index, width, height);
		GUIBox.Draw(new Rect(rect.x - padding, rect.y - padding, rect.width + padding * 2, rect.height + padding * 2), new Color(0, 0, 0, 0.5f * alpha));
		GUI.Label(rect, string.Format(descriptionFormat, config.type, config.count, count, config.minWave), labelStyle);

		// A target of zero counts as full; otherwise, e.g., 3 of 10 gives a bar 30% of the padded
		// width.
		var progress = config.count == 0 ? 1 : Mathf.Min(1, (float)count / config.count);
		if (progress > 0)
			GUIBox.Draw(new Rect(rect.x - padding, rect.y + rect.height + padding - progressBarThickness, progress * (rect.width + padding * 2), progressBarThickness), labelStyle.normal.textColor);
	}
}
