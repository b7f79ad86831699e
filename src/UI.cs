/*
 * Draws the player's heads-up display and turns screen touches into game actions. Each frame,
 * Update runs first. It follows changes in dosh, health and the ghost timer, takes the first
 * unclaimed new touch, and sends it to the pause button, the fire-mode button or the vertical
 * reload slider. The slider moves the weapon through its Idle, Starting and Reloading states.
 * OnGUI then reads the same timers, lastDamage, sliderY and weapon state to paint the overlay,
 * counters, ammo icons and slider. Instance is set in Awake and cleared in OnDestroy so that
 * Weapon.Fire can reach the HUD.
 */
using System;
using System.Linq;
using UnityEngine;

public class UI : MonoBehaviour
{
	/// <summary>
	/// The reload is committed once the handle comes within this distance of the bottom of the
	/// track.
	/// </summary>
	private static readonly float sliderThreshold = 40f * Init.retinaMultiplier;
	private const float damageFlashTime = 0.1f;
	private const float minKillbarkInterval = 7f;
	private const float doshFlashTime = 0.5f;
	private const float ghostFlashTime = 4f;
	private const float ghostFadeTime = 0.2f;
	public static UI Instance;
	public GUISkin skin;
	private PlayerHealth health;
	private Player player;
	public TextureProxy damageOverlay;
	public TextureProxy downArrow;
	public TextureProxy pause;
	public TextureProxy fireModeButton;
	public TextureProxy slider;
	public TextureProxy ghost;
	private InputProxy fireModeInput = new InputProxy();
	private InputProxy sliderInput = new InputProxy();
	private float lastHealth;
	private float lastDamage;
	private float lastKillbark;
	private float sliderY;
	private Rect sliderSize;
	private int lastDosh;
	private float doshTimer;
	private float ghostTimer;

	/// <summary>
	/// Plays a kill voice line at most once every 7 seconds. The chance grows by 8% per kill, so 3
	/// kills give 0.24, and 13 kills (1.04) always pass once the interval has elapsed.
	/// </summary>
	public void Killbark(int kills)
	{
		if (Time.time - lastKillbark > minKillbarkInterval && UnityEngine.Random.Range(0f, 1f) < kills * 0.08f)
		{
			lastKillbark = Time.time;
			Wwise.Event(AK.EVENTS.PLAY_DIA_KILLBARK, gameObject);
		}
	}

	/// <summary>
	/// Restarts the 4-second ghost banner; OnGUI works out its fade-in and fade-out from ghostTimer
	/// alone.
	/// </summary>
	public void ShowGhost()
	{
		ghostTimer = ghostFlashTime;
	}

	private void Awake()
	{
		// Player and PlayerHealth must sit on this same GameObject, because Update and OnGUI
		// dereference both without null checks.
		health = GetComponent<PlayerHealth>();
		player = GetComponent<Player>();
		Instance = this;
		sliderSize = new Rect(0, 0, 80f * Init.retinaMultiplier, 24f * Init.retinaMultiplier);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Returns a 300-unit track, scaled, on the left edge and centred vertically. With a screen
	/// height of 1080 and a multiplier of 1, y = 540 - 150 = 390.
	/// </summary>
	private Rect sliderContainer
	{
		get
		{
			float length = 300f * Init.retinaMultiplier;
			return new Rect(0, Screen.height * 0.5f + length * -0.5f, sliderSize.width, length);
		}
	}

	/// <summary>
	/// sliderY is the handle's offset from the top of the track, so 0 puts the handle at the top.
	/// </summary>
	private Rect sliderRect
	{
		get
		{
			Rect sc = sliderContainer;
			return new Rect(sc.x, sliderY + sc.y, sliderSize.width, sliderSize.height);
		}
	}

	private Rect pauseRect
	{
		get { return new Rect(Screen.width - 40f * Init.retinaMultiplier - pause.proxy.width, Screen.height * 0.1f, pause.proxy.width, pause.proxy.height); }
	}

	private Rect fireModeRect
	{
		get { return new Rect(40f * Init.retinaMultiplier, Screen.height - (fireModeButton.proxy.height) - 40f * Init.retinaMultiplier, fireModeButton.proxy.width, fireModeButton.proxy.height); }
	}

	private void Update()
	{
		// Time.deltaTime is zero when the time scale is zero. Skipping those frames freezes the
		// timers and ignores touches while time is stopped.
		if (Time.deltaTime == 0)
			return;

		// A change in dosh restarts the flash, and the timer only counts down on frames where dosh
		// did not change.
		if (player.dosh != lastDosh)
		{
			doshTimer = doshFlashTime;
			lastDosh = player.dosh;
		}
		else if (doshTimer > 0)
		{
			doshTimer -= Time.deltaTime;
		}

		if (ghostTimer > 0)
		{
			ghostTimer -= Time.deltaTime;
		}

		// Only a drop in health stamps lastDamage; healing just updates the stored value.
		if (health.value != lastHealth)
		{
			if (health.value < lastHealth)
				lastDamage = Time.time;

			lastHealth = health.value;
		}

		// Only one new touch is handled per frame; any other new touches are not looked at in this
		// frame.
		var click = GlobalInputProxy.UnclaimedNew.FirstOrDefault();

		if (click != null)
		{
			if (InputProxy.RectCheck(click, pauseRect, 50f))
			{
				Wwise.Event(AK.EVENTS.PLAY_UI_CLICK, gameObject);
				fireModeInput.Claim(click);
				GetComponent<PauseMenu>().Show();
			}
		}

		Weapon w = player.weapon;

		if (w != null)
		{
			// Fire mode acts as a hold button. It turns on when a new touch lands on the button
			// and stays on only while a touch claimed by fireModeInput is still over it, so
			// lifting the finger or sliding off turns it off.
			if (click != null && !player.fireMode && InputProxy.RectCheck(click, fireModeRect, 50f))
			{
				fireModeInput.Claim(click);
				player.fireMode = true;
			}
			else if (player.fireMode)
			{
				bool found = false;
				foreach (var v in fireModeInput.ClaimedActive)
				{
					if (InputProxy.RectCheck(v, fireModeRect, 50f))
					{
						found = true;
						break;
					}
				}
				if (!found)
					player.fireMode = false;
			}

			if (w.canReload)
			{
				// In the Idle state, grabbing the handle moves the weapon to Starting. A touch
				// elsewhere on the track is claimed but starts nothing. Resetting sliderY keeps
				// the handle at the top.
				if (w.state == Weapon.ReloadState.Idle)
				{
					if (click != null)
					{
						if (InputProxy.RectCheck(click, sliderRect, 60f))
						{
							sliderInput.Claim(click);
							w.StartingReload();
						}
						else if (InputProxy.RectCheck(click, sliderContainer, 0f))
						{
							sliderInput.Claim(click);
						}
					}

					sliderY = 0f;
				}
				else if (w.state == Weapon.ReloadState.Starting)
				{
					// Letting go before the threshold cancels the reload; otherwise the handle
					// follows the first claimed input.
					if (sliderInput.ClaimedActive.Count() == 0)
					{
						w.CancelReload();
					}
					else
					{
						var input = sliderInput.Claimed[0];
						// Centres the handle on the finger and clamps it to the track. With a
						// multiplier of 1, the range is 0 to 276 (300 - 24), and StartReload fires
						// once sliderY goes above 236 (276 - 40).
						sliderY = Mathf.Clamp(input.uiPosition.y - sliderSize.height * 0.5f - sliderContainer.y, 0,
							sliderContainer.height - sliderSize.height);

						if (sliderY > sliderContainer.height - sliderThreshold - sliderSize.height)
						{
							w.StartReload();
						}
					}
				}
				else
				{
					// While reloading, the handle climbs from the bottom to the top. A progress of
					// 0.25 gives 0.75 × 276 = 207, and Max stops it from going past the top once
					// progress exceeds 1.
					sliderY = Mathf.Max(0, 1f - w.reloadProgress) * (sliderContainer.height - sliderSize.height);
				}
			}
		}
	}

	private void OnGUI()
	{
		if (Time.deltaTime == 0)
		return;

		GUI.skin = skin;

		float overlayAlpha = 0;
		// The overlay shows at full strength for 0.1 s after a hit; otherwise it tracks missing
		// health, so a health of 0.3 gives an alpha of 0.7.
		if (Time.time - lastDamage < damageFlashTime)
		{
			overlayAlpha = 1;
		}
		else if (health.value < 1)
			overlayAlpha = 1 - health.value;

		if (overlayAlpha > 0)
		{
			GUI.color = new Color(1, 1, 1, overlayAlpha);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), damageOverlay.proxy, ScaleMode.StretchToFill, true);
			GUI.color = Color.white;
		}

		GUI.DrawTexture(pauseRect, pause.proxy);
		// This is the skin's shared Label style and it is changed in place, so alignment and
		// colour are reset after each special use to keep later labels unaffected.
		var labelStyle = GUI.skin.GetStyle("Label");
		labelStyle.alignment = TextAnchor.UpperLeft;
		labelStyle.fontSize = (int)(24f * Init.retinaMultiplier);

		if (doshTimer > 0)
		{
			// The colour fades from yellow back to white as the timer runs out: a = 1 gives
			// (1,1,0) and a = 0.5 gives (1,1,0.5).
			float a = doshTimer / doshFlashTime;
			labelStyle.normal.textColor = new Color(1, 1, 1 - a, 1);
		}
		else
		{
			labelStyle.normal.textColor = Color.white;
		}

		GUI.Label(new Rect(pauseRect.x - 160 * Init.retinaMultiplier, Screen.height * 0.1f, 150 * Init.retinaMultiplier, 50 * Init.retinaMultiplier), string.Format("· {0}", player.dosh), labelStyle);

		if (ghostTimer > 0)
		{
			// In the first half of the timer the banner fades in over 0.2 s, so 4 gives 0 and 3.8
			// gives 1. In the second half it fades out, so 0.1 gives 0.5. The clamp holds it at 1
			// in between.
			GUI.color = new Color(1, 1, 1, Mathf.Clamp(ghostTimer > ghostFlashTime * 0.5f ? 1f - (ghostTimer - (ghostFlashTime - ghostFadeTime)) / ghostFadeTime : ghostTimer / ghostFadeTime, 0f, 1f));
			GUI.DrawTexture(new Rect(Screen.width - 40f * Init.retinaMultiplier - ghost.proxy.width, Screen.height * 0.9f - ghost.proxy.height, ghost.proxy.width, ghost.proxy.height), ghost.proxy);

			labelStyle.normal.textColor = Color.red;
			labelStyle.alignment = TextAnchor.MiddleRight;

			GUI.Label(new Rect(Screen.width - 300 * Init.retinaMultiplier - ghost.proxy.width, Screen.height * 0.9f - ghost.proxy.height, 240 * Init.retinaMultiplier, ghost.proxy.height), "Incoming Transmission: Ghost", labelStyle);
			labelStyle.alignment = TextAnchor.UpperLeft;
		}

		labelStyle.normal.textColor = Color.white;

		Weapon w = player.weapon;
		// The whole weapon HUD is hidden while the player is rolling.
		if (w != null && player.currentState != Player.State.Rolling)
		{
			GUI.color = player.fireMode ? Color.red : Color.white;
			GUI.DrawTexture(fireModeRect, fireModeButton.proxy, ScaleMode.StretchToFill, true);
			Color c;
			// The same colour also tints the slider track. The low-ammo limit is a quarter of the
			// magazine plus one, so a magSize of 12 turns yellow at 4 rounds or fewer.
			if (w.state == Weapon.ReloadState.Reloading)
			{
				c = new Color(1, 1, 0, 1);
			}
			else if (w.ammo == 0)
			{
				c = new Color(1, 0, 0, 1);
			}
			else if (w.ammo <= (int)(w.magSize * 0.25f) + 1)
			{
				c = new Color(1, 1, 0, 1);
			}
			else
			{
				c = new Color(1, 1, 1, 1);
			}

			GUI.color = c;
			var icon = w.bulletIcon.proxy;
			if (icon != null)
			{
				float iconX = 128 * Init.retinaMultiplier;
				float baseIconX = iconX;
				float iconY = Screen.height * 0.1f;
				float iconMul = icon.width * 1.5f;

				// Draws one icon per round, spaced 1.5 icon widths apart and wrapping to a new row
				// after every 13 icons.
				for (int i = 0; i < w.ammo; ++i)
				{
					if (i > 0 && i % 13 == 0)
					{
						iconY += icon.height + 2 * Init.retinaMultiplier;
						iconX = baseIconX;
					}
					GUI.DrawTexture(new Rect(iconX, iconY, icon.width, icon.height), icon);
					iconX += iconMul;
				}
			}

			var magIcon = w.magIcon.proxy;
			if (magIcon != null)
			{
				GUI.DrawTexture(new Rect(40f * Init.retinaMultiplier, Screen.height * 0.1f, magIcon.width, magIcon.height), magIcon);
				GUI.Label(new Rect(48f * Init.retinaMultiplier + magIcon.width, Screen.height * 0.1f, 100f * Init.retinaMultiplier, 50f * Init.retinaMultiplier),
					w.mags == -1 ? "∞" : string.Format("x{0}", w.mags), labelStyle);
			}

			if (w.canReload)
			{
				Rect container = sliderContainer;
				GUIBox.Draw(container, new Color(c.r, c.g, c.b, 0.5f));
				Rect s = sliderRect;

				if (w.state != Weapon.ReloadState.Reloading)
				{
					if (w.ammo == 0)
					{
						float pulse = 0.5f + Mathf.Sin(Time.time * 20f) * 0.5f;
						GUI.color = new Color(1, 1, 1, pulse);
						// The pulsing arrow sits below the handle; Min keeps it inside the bottom
						// of the track.
						GUI.DrawTexture(new Rect(s.x + (s.width - downArrow.proxy.width) * 0.5f, Mathf.Min(container.y + container.height - downArrow.proxy.height, s.y + s.height + downArrow.proxy.height - 5 * Init.retinaMultiplier), downArrow.proxy.width, downArrow.proxy.height), downArrow.proxy, ScaleMode.StretchToFill, true);

						if (w.state != Weapon.ReloadState.Starting)
						{
							// Rotates the GUI 90° about the track's top-left corner so that
							// "Reload" runs along the track. The matrix is then set back to
							// identity so later draws are not rotated.
							GUIUtility.RotateAroundPivot(90f, container.position);
							labelStyle.alignment = TextAnchor.MiddleCenter;
							labelStyle.normal.textColor = new Color(1, 1, 1, pulse);
							GUI.Label(new Rect(container.x, container.y - container.width + 6 * Init.retinaMultiplier, container.height,
								container.width),
								"Reload", labelStyle);

							GUI.matrix = Matrix4x4.identity;
						}
					}
				}

				GUI.color = Color.white;
				// The handle is drawn last, in white, so that it sits above the track and the
				// arrow.
				GUI.DrawTexture(s, slider.proxy, ScaleMode.StretchToFill);
			}
		}
	}
}
