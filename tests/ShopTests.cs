/*
 * Tests shopping and pickups on a loaded map: buying from stands, upgrading and powering a turret,
 * and carrying and throwing batteries. Each test places the player or spawned objects, advances
 * time with wait or Until, then checks dosh, components, sound names in Game.Sounds and entries in
 * the Game.Progress list.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests
{
	/// <summary>
	/// Returns the first screen line that labels exactly this text, or null when no such label is
	/// drawn.
	/// </summary>
	static string prompt(Game game, string text)
	{
		return game.Screen.Split('\n').FirstOrDefault(l => l.StartsWith("label \"" + text + "\""));
	}

	[Fact]
	public void BuyStandsSellForDosh()
	{
		var game = Game.OnMap();
		var player = game.Player;
		var stand = GameObject.Find("Sniper Stand").transform.position;
		player.transform.position = stand + new Vector3(-4, 2, 0);
		game.Do("wait 0.1");
		// At the starting dosh the 150 price shows in red and a tap buys nothing. At 200 dosh it
		// shows in yellow, and buying leaves 50.
		Assert.EndsWith("rgba(1, 0, 0, 1)", prompt(game, "· 150"));
		game.Tap(stand);
		Assert.Null(player.weapon);

		player.dosh = 200;
		game.Do("wait 0.1");
		Assert.EndsWith("rgba(1, 1, 0, 1)", prompt(game, "· 150"));
		game.Tap(stand);
		Assert.Contains("PLAY_PURCHASE_COMPLETE", game.Sounds);
		Assert.Equal(50, player.dosh);
		Assert.IsType<Sniper>(player.weapon);

		stand = GameObject.Find("Battery Stand").transform.position;
		player.transform.position = stand + new Vector3(-4, 2, 0);
		game.Do("wait 0.1");
		game.Tap(stand);
		// The battery stand takes the remaining 50, but the battery reaches the player only later.
		Assert.Equal(0, player.dosh);
		game.Until(() => player.battery != null);
	}

	[Fact]
	public void TurretsUpgradeChargeFromTheCarriedBatteryAndShoot()
	{
		var game = Game.OnMap();
		var list = Game.Progress();
		var player = game.Player;
		var turret = GameObject.Find("Turret").GetComponent<Turret>();
		var near = turret.transform.position + new Vector3(-6, 3, 0);
		player.transform.position = near;
		player.dosh = 300;
		game.Do("wait 0.1");
		// 300 minus 100 leaves 200. After the 200 upgrade to level 2, no price shows and the
		// turret cannot be tapped.
		Assert.NotNull(prompt(game, "·100"));
		game.Tap(turret.transform.position);
		Assert.Equal(1, turret.level);
		Assert.Equal(200, player.dosh);
		Assert.NotNull(prompt(game, "·200"));
		game.Tap(turret.transform.position);
		Assert.Equal(2, turret.level);
		Assert.Null(prompt(game, "·200"));
		Assert.False(turret.GetComponent<InteractiveItem>().tappable);

		var battery = game.Put("Battery", Vector3.zero).GetComponent<Battery>();
		battery.Attach(player.gameObject);
		// Walking out and back in installs the carried battery: the player loses it and its object
		// is destroyed.
		player.transform.position = new Vector3(-40, 3, -40);
		game.Do("wait 0.1");
		player.transform.position = near;
		game.Do("wait 0.1");
		Assert.Null(player.battery);
		Assert.True(battery == null);
		Assert.Contains("PLAY_BATTERY_INSTALL", game.Sounds);
		var spare = game.Put("Battery", turret.transform.position + new Vector3(0, 2, 0));
		game.Do("wait 0.2");
		Assert.False(spare == null);

		var harvester = game.Put("Harvester", turret.transform.position + new Vector3(20, 3, 15)).GetComponent<EnemyHealth>();
		game.Until(() => harvester.health < 1);
		Assert.Contains("PLAY_TURRETFIRE", game.Sounds);
		game.Until(() => !harvester.alive);
		// The list was fetched before the kill but is read after it, so entries added during the
		// test are expected in it.
		Assert.Contains("weaponkill Turret 1", list);

		game.Do("wait 120");
		Assert.Contains("PLAY_BATTERY_EXPIRE", game.Sounds);
	}

	[Fact]
	public void BatteriesArePickedUpByWalkingOverThemAndExplodeWhenThrown()
	{
		var game = Game.OnMap();
		var list = Game.Progress();
		var player = game.Player;
		// A battery put two units away is already held when Put returns.
		var battery = game.Put("Battery", player.transform.position + new Vector3(2, 0, 0)).GetComponent<Battery>();
		Assert.Same(battery, player.battery);
		Assert.Contains("PLAY_BATTERY_PICKUP", game.Sounds);

		battery.OnRoll(new Vector3(1, 0, 1));
		game.Until(() => battery.GetComponent<Rigidbody>().velocity.y < 0 && battery.transform.position.y < 4);
		var at = battery.transform.position;
		// Enemies spawn where the thrown battery lands. The blast kills both harvesters, while the
		// farther giant keeps 5 health and is knocked away.
		var giant = game.Put("Frost Giant", new Vector3(at.x - 18, 4, at.z - 18), false).GetComponent<EnemyHealth>();
		game.Put("Harvester", new Vector3(at.x + 2, 3, at.z), false);
		game.Put("Harvester", new Vector3(at.x - 2, 3, at.z));
		game.Until(() => battery == null);
		Assert.Contains("PLAY_EXPLO", game.Sounds);
		Assert.Contains("weaponkill Flame Energy 2", list);
		Assert.Contains("multikill 2", list);
		Assert.Equal(5, giant.health);
		Assert.True(giant.GetComponent<Rigidbody>().velocity.magnitude > 1);
	}
}
