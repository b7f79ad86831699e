/*
 * Drives the player through the host's touch commands (down, move, up, tap, swipe) at GUI or world
 * points, where a trailing 1 names a second finger. It checks drop-in, movement, shooting,
 * weapons, reloading, the HUD, pause and health. pickUpPistol taps the map's pistol, and the
 * Reload pair presses the slider and drags it down.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests
{
	const string Reload = "down 40 222", ReloadPulled = "move 40 480";

	static Weapon pickUpPistol(Game game)
	{
		game.Tap(GameObject.Find("Pistol").transform.position);
		return game.Player.weapon;
	}

	[Fact]
	public void DropInSpawnsThePlayerThenHandsOver()
	{
		var game = new Game();
		// These are the same taps as Game.OnMap, but the test stops as soon as the map scene loads
		// so the drop-in can be watched.
		game.Do("tap 1000 186", "tap 178 360", "wait 1.5", "tap 640 600");
		game.Until(() => game.Scene == Scenes.FreeMap);
		game.Do("wait 0.1");
		Assert.Contains("PLAY_JET", game.Sounds);
		Assert.Null(game.Player);

		game.Until(() => game.Player != null);
		var player = game.Player;
		Assert.Equal(0, (player.transform.position - Scenes.SpawnPoint).magnitude, 1);
		// The player faces (−1, 0, −1) normalized, about (−0.71, 0, −0.71), to two decimals.
		Assert.Equal(0, (player.transform.rotation * Vector3.forward - new Vector3(-1, 0, -1).normalized).magnitude, 2);
		game.Do("wait 0.1");
		Assert.True(player.animation.IsPlaying("Land"));
		game.Do("wait 0.1");
		Assert.NotNull(GameObject.Find("LandingDust(Clone)"));

		// The drop-in ends when PlayerSpawn is gone, after which the game-start dialogue is posted
		// and its transmission label shows.
		game.Until(() => GameObject.Find("PlayerSpawn") == null);
		Assert.Contains("PLAY_DIA_GAMESTART_GHOST", game.Sounds);
		Assert.Contains("\"Incoming Transmission: Ghost\"", game.Screen);
	}

	[Fact]
	public void DraggingOnTheGroundMovesThePlayerAndTheCameraFollows()
	{
		var game = Game.OnMap();
		var player = game.Player;
		var camera = Camera.main.transform.position;
		var goal = new Vector3(-25, 0, -25);
		// The finger stays down on the ground, so the controller keeps steering toward that point
		// at max speed 20, with the target marker and compass shown.
		game.Do("down " + game.At(goal), "wait 0.5");
		var controller = player.GetComponent<RigidbodyController>();
		Assert.Equal(RigidbodyController.Mode.Target, controller.mode);
		Assert.Equal(20f, controller.maxSpeed);
		Assert.True(GameObject.Find("Target(Clone)").GetComponent<Renderer>().enabled);
		Assert.True(player.compass.GetComponentInChildren<MeshRenderer>().enabled);
		game.Do("wait 0.5", "up");
		Assert.True(player.transform.position.x < -5 && player.transform.position.z < -5);
		// The camera's movement has a positive dot product with the goal's direction from the
		// origin, since it follows the player.
		Assert.True(Vector3.Dot(Camera.main.transform.position - camera, goal) > 0);
	}

	[Fact]
	public void TappingAnEnemyShootsItAndANearTapAutoAims()
	{
		var game = Game.OnMap();
		var giant = game.Put("Frost Giant", new Vector3(20, 4, 20)).GetComponent<EnemyHealth>();
		// While moving, a second finger's tap on an enemy with no weapon in hand does nothing.
		var errors = new System.IO.StringWriter();
		var stderr = System.Console.Error;
		// Console.Error is swapped for a writer so that any exception logged during the two-finger
		// sequence shows up in errors.
		System.Console.SetError(errors);
		game.Do("down " + game.At(game.Player.transform.position), "wait 0.2", "down " + game.At(giant.transform.position) + " 1", "up 1", "up");
		System.Console.SetError(stderr);
		Assert.Equal(Player.State.Idle, game.Player.currentState);
		Assert.DoesNotContain("Exception", errors.ToString());
		Assert.Equal(6, giant.health);

		var pistol = pickUpPistol(game);
		Assert.Equal("Pistol", pistol.type);

		game.Tap(giant.transform.position);
		// A direct hit takes 1.1 health and one round (ammo 10 to 9) and pushes the giant away
		// from the origin.
		Assert.Equal(6 - 1.1f, giant.health, 3);
		Assert.Equal(9, pistol.ammo);
		Assert.True(Vector3.Dot(giant.GetComponent<Rigidbody>().velocity, giant.transform.position) > 0);
		Assert.Contains(Object.FindObjectsOfType<LineRenderer>(), line => line.enabled);
		Assert.Contains("PLAY_WEAPON_FIRE_PISTOL", game.Sounds);

		game.Tap(giant.transform.position + new Vector3(-4, -4, 0));
		// A tap offset by (−4, −4, 0) still hits through auto-aim at half damage: 6 − 1.1 − 0.55 =
		// 4.35.
		Assert.Equal(6 - 1.1f - 0.55f, giant.health, 3);

		pistol.ammo = 0;
		game.Tap(giant.transform.position);
		Assert.Equal("PLAY_WEAPON_DRYFIRE", game.Sounds.Last());
	}

	[Fact]
	public void TappingNearATappableItemInteractsWithIt()
	{
		var game = Game.OnMap();
		// A tap 3 units off in z and 0.75 below the pistol still counts as tapping it.
		game.Tap(GameObject.Find("Pistol").transform.position + new Vector3(0, -0.75f, 3));
		Assert.NotNull(game.Player.weapon);
	}

	[Fact]
	public void FireModeFiresEveryTapWhileTheButtonIsHeld()
	{
		var game = Game.OnMap();
		var pistol = pickUpPistol(game);
		// (88, 632) is the centre of the fire-mode button's 96-pixel texture at (40, 584), held
		// here by finger 1.
		game.Do("down 88 632 1");
		Assert.True(game.Player.fireMode);
		Assert.Contains("texture fireModeButton at (40, 584, 96, 96) rgba(1, 0, 0, 1)", game.Screen);

		// In fire mode, a tap on plain ground also fires and uses one round.
		game.Tap(new Vector3(10, 0, -10));
		Assert.Equal(9, pistol.ammo);
		var hound = game.Put("Frost Hound", new Vector3(15, 3, 15)).GetComponent<EnemyHealth>();
		game.Tap(hound.transform.position + new Vector3(-3, -3, 0));
		// The auto-aimed 0.55 is scaled by Weapon.FireModeMultiplier and taken from the hound's
		// 0.6.
		Assert.Equal(0.6f - 0.55f * Weapon.FireModeMultiplier, hound.health, 3);

		game.Do("up 1");
		Assert.False(game.Player.fireMode);
	}

	[Fact]
	public void ASwipeRollsMeleesAndThrowsTheBattery()
	{
		var game = Game.OnMap();
		var player = game.Player;
		var progress = Game.Progress();
		var battery = game.Put("Battery", Vector3.zero).GetComponent<Battery>();
		battery.Attach(player.gameObject);
		var hound = game.Put("Frost Hound", new Vector3(6, 3, 6)).GetComponent<EnemyHealth>();

		// The swipe from the player toward (25, 0, 25) rolls and throws the battery upward. Within
		// 0.5 s it kills, by melee, the hound at (6, 3, 6) on its path.
		game.Do("swipe " + game.At(player.transform.position) + " " + game.At(new Vector3(25, 0, 25)));
		Assert.Equal(Player.State.Rolling, player.currentState);
		Assert.Single(game.Sounds, s => s == "PLAY_PLAYER_ROLL");
		Assert.Equal(1, Quests.GetCount("roll_x10@1"));
		Assert.Null(player.battery);
		Assert.True(battery.GetComponent<Rigidbody>().velocity.y > 0);
		game.Do("wait 0.5");
		Assert.False(hound.alive);
		Assert.Single(game.Sounds, s => s == "PLAY_PLAYER_MELEE");
		Assert.Contains("melee Frost Hound 1", progress);
		Assert.Equal(Player.State.Idle, player.currentState);
		game.Until(() => battery == null);
		Assert.Contains("PLAY_EXPLO", game.Sounds);
	}

	[Fact]
	public void PullingTheSliderReloadsAndTheFirstReloadStartsTheWaves()
	{
		var game = Game.OnMap();
		var pistol = pickUpPistol(game);
		var spawner = Game.Spawner;
		// Pressing and releasing without the drag does not reload, and the spawner stays off until
		// the first real reload.
		game.Do(Reload, "up");
		Assert.Equal(Weapon.ReloadState.Idle, pistol.state);
		Assert.False(spawner.enabled);

		game.Do(Reload, ReloadPulled);
		Assert.Equal(Weapon.ReloadState.Reloading, pistol.state);
		Assert.Equal(0, pistol.ammo);
		Assert.True(spawner.enabled);
		Assert.Contains("\"Kill 10 Harvesters (0/10)\"", game.Screen);
		game.Do("up", "wait 1");
		Assert.Equal(Weapon.ReloadState.Idle, pistol.state);
		Assert.Equal(10, pistol.ammo);
		Assert.Equal(-1, pistol.mags);

		var sniper = game.Put("Sniper", game.Player.transform.position + new Vector3(3, 0, 0)).GetComponent<Sniper>();
		game.Tap(sniper.transform.position);
		game.Do(Reload, ReloadPulled, "up", "wait 1.4");
		Assert.Equal(Weapon.ReloadState.Reloading, sniper.state);
		game.Do("wait 0.2");
		// The sniper's reload lasts longer than 1.4 s but ends by 1.6 s, filling 5 rounds.
		Assert.Equal(5, sniper.ammo);
		Assert.Equal(1, sniper.mags);
	}

	[Fact]
	public void WeaponsArePickedUpSwappedAndMerged()
	{
		var game = Game.OnMap();
		Assert.Contains("label \"Pistol\"", game.Screen);
		var pistol = pickUpPistol(game);
		Assert.Contains("PLAY_WEAPON_PICKUP", game.Sounds);

		var sniper = game.Put("Sniper", game.Player.transform.position + new Vector3(3, 0, 0)).GetComponent<Sniper>();
		game.Tap(sniper.transform.position);
		Assert.Same(sniper, game.Player.weapon);
		Assert.Null(pistol.transform.parent);
		Assert.True(pistol.GetComponent<InteractiveItem>().enabled);

		var spare = game.Put("Sniper", game.Player.transform.position).GetComponent<Sniper>();
		// A second sniper placed at the player merges into the held one, which then has 5
		// magazines, and the copy is destroyed.
		Assert.Equal(5, sniper.mags);
		Assert.True(spare == null);

		sniper.ammo = sniper.mags = 0;
		game.Tap(pistol.transform.position);
		Assert.Same(pistol, game.Player.weapon);
		// An empty sniper dropped for the pistol is destroyed rather than left to be picked up.
		Assert.True(sniper == null);
	}

	[Fact]
	public void TheSniperHitsEveryEnemyInItsConeOnceEveryInterval()
	{
		var game = Game.OnMap();
		var sniper = game.Put("Sniper", game.Player.transform.position + new Vector3(3, 0, 0)).GetComponent<Sniper>();
		game.Tap(sniper.transform.position);
		var near = game.Put("Frost Giant", new Vector3(20, 4, 20)).GetComponent<EnemyHealth>();
		var far = game.Put("Frost Giant", new Vector3(35, 4, 35)).GetComponent<EnemyHealth>();
		var aside = game.Put("Frost Giant", new Vector3(-20, 4, 20)).GetComponent<EnemyHealth>();

		game.Tap(far.transform.position);
		// The near giant inside the cone takes 0.9 and the tapped far one takes 2.7, while the one
		// to the side is untouched.
		Assert.Equal(6 - 0.9f, near.health, 3);
		Assert.Equal(6 - 2.7f, far.health, 3);
		Assert.Equal(6, aside.health);
		game.Tap(far.transform.position);
		// The second tap comes right away, inside the interval, so only one shot counts against
		// the ammo.
		Assert.Equal(4, sniper.ammo);
	}

	[Fact]
	public void TheHudShowsAmmoMagazinesDoshDamageSliderAndPause()
	{
		var game = Game.OnMap();
		var pistol = pickUpPistol(game);
		var screen = game.Screen;
		// A full pistol shows ten untinted bullet textures.
		Assert.Equal(10, screen.Split('\n').Count(l => l.StartsWith("texture PistolBullet") && !l.Contains("rgba")));
		Assert.Contains("label \"∞\"", screen);
		Assert.Contains("texture slider", screen);
		Assert.Contains("texture pause at (1176, 72, 64, 64)", screen);

		pistol.ammo = 3;
		game.Player.dosh += 25;
		game.Player.GetComponent<PlayerHealth>().Damage(0.4f);
		game.Do("wait 0.2");
		screen = game.Screen;
		Assert.Contains("texture PistolBullet at (128, 72, 8, 24) rgba(1, 1, 0, 1)", screen);
		Assert.Contains("texture damageOverlay at (0, 0, 1280, 720) rgba(1, 1, 1, 0.4)", screen);
		Assert.Contains("label \"· 25\" at (1016, 72, 150, 50) rgba(1, 1, 0.", screen);

		pistol.ammo = 0;
		pistol.mags = 2;
		game.Do("wait 0.5");
		screen = game.Screen;
		Assert.Contains("label \"x2\"", screen);
		Assert.Contains("label \"Reload\"", screen);
		// After 0.5 s the dosh label loses its tint.
		Assert.Contains("label \"· 25\" at (1016, 72, 150, 50)\n", screen);
	}

	[Fact]
	public void PauseFreezesTimeUntilResumedOrLeftForTheMenu()
	{
		var game = Game.OnMap();
		// (1208, 104) is the centre of the 64-pixel pause texture at (1176, 72). In the pause
		// menu, (1000, 186) resumes and (1000, 236) leaves for the Menu with the time scale back
		// at 1.
		game.Do("tap 1208 104");
		Assert.Equal(0, Time.timeScale);
		Assert.Equal("PAUSE", game.Sounds.Last());
		Assert.Contains("\"Resume\"", game.Screen);
		game.Do("tap 1000 186");
		Assert.Equal(1, Time.timeScale);
		Assert.Contains("RESUME", game.Sounds);
		Assert.DoesNotContain("\"Resume\"", game.Screen);

		game.Do("tap 1208 104", "tap 1000 236");
		game.Until(() => game.Scene == "Menu");
		Assert.Equal(1, Time.timeScale);
	}

	[Fact]
	public void PlayerHealthTakesHitsAfterInvincibilityAndRecharges()
	{
		var game = Game.OnMap();
		var health = game.Player.GetComponent<PlayerHealth>();
		var progress = Game.Progress();
		Assert.False(health.Buff(0.1f));

		health.Damage(0.3f);
		// The second 0.3 hit, with no frame in between, is absorbed by invincibility and leaves
		// 0.7. After 0.3 s the next hit counts, bringing health to 0.4.
		health.Damage(0.3f);
		Assert.Equal(0.7f, health.value, 3);
		game.Do("wait 0.3");
		health.Damage(0.3f);
		Assert.Equal(0.4f, health.value, 3);
		Assert.True(health.Buff(0.1f));
		Assert.Equal(0.5f, health.value, 3);

		game.Do("wait 5");
		Assert.InRange(health.value, 0.5f, 0.99f);
		// Recharge takes more than 5 s but is full by 6.5 s, and only then is "neardeath 1"
		// reported.
		Assert.DoesNotContain("neardeath 1", progress);
		game.Do("wait 1.5");
		Assert.Equal(1, health.value);
		Assert.Contains("neardeath 1", progress);

		game.Do("wait 0.3");
		health.Damage(0.2f);
		// From 0.8 health, recharge is full within 5.1 s.
		game.Do("wait 5.1");
		Assert.Equal(1, health.value);
	}
}
