/*
 * Places enemies from the cheat console's prefab list with Game.Put, or lets the Spawner run, then
 * checks their movement, attacks, damage rules, kill rewards and the mission events they report.
 * Game.Progress collects those events as "name[ type] count" strings, and Game.Until runs frames
 * until a state is reached or 600 frames pass.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests
{
	/// <summary>
	/// Iterates over a copy, so the loop holds whether or not a killing blow changes
	/// EnemyHealth.Enemies while it runs.
	/// </summary>
	static void killAll()
	{
		foreach (var e in EnemyHealth.Enemies.ToList()) e.Damage(100);
	}

	[Fact]
	public void WavesRunInOrderUntilTheGameIsWon()
	{
		var game = Game.OnMap();
		var sun = Game.Spawner.light;
		// The spawner is off on a fresh map, and enabling it directly starts the waves without the
		// first reload.
		Game.Spawner.enabled = true;
		game.Do("wait 1.5");
		Assert.Contains("label \"Wave 1\"", game.Screen);
		Assert.Contains("PLAY_MUS_WAVESTART", game.Sounds);
		game.Do("wait 7");
		var line = game.Sounds.Single(s => s.StartsWith("PLAY_DIA_WAVESTART"));
		// The Ghost transmission text shows exactly when the posted wave-start line is the Ghost
		// one.
		Assert.Equal(line == "PLAY_DIA_WAVESTART_GHOST", game.Screen.Contains("Incoming Transmission: Ghost"));
		Assert.Equal(3, EnemyHealth.Enemies.Count);
		var point = EnemyHealth.Enemies[0].transform.position;
		Assert.All(EnemyHealth.Enemies, e => Assert.True((e.transform.position - point).magnitude < 45));

		killAll();
		game.Do("wait 0.1");
		Assert.Equal(2, Game.Spawner.CurrentWave);
		game.Do("wait 3.5");
		// At wave 2 the light stands at 1 − 1/7, about 0.86 to two decimals.
		Assert.Equal(1 - 1 / 7f, sun.intensity, 2);
		Assert.Contains("label \"Wave 2\"", game.Screen);

		Game.Spawner.GoTo(5);
		game.Do("wait 6");
		var giant = EnemyHealth.Enemies.Single(e => e.name.StartsWith("Frost Giant"));
		Assert.Equal(4, giant.transform.position.y, 1);

		Game.Spawner.GoTo(6);
		game.Do("wait 1.1");
		// Going to wave 6 after wave 5 ends the game as won, and the Menu loads after that.
		Assert.Contains("\"You survived!\"", game.Screen);
		Assert.Contains("PLAY_MUS_GAMEOVER", game.Sounds);
		game.Until(() => game.Scene == "Menu");
	}

	[Fact]
	public void MeleeEnemiesChaseTurnAndHitOnTheirAttacksTimes()
	{
		var game = Game.OnMap();
		var list = Game.Progress();
		var player = game.Player;
		var health = player.GetComponent<PlayerHealth>();
		var harvester = game.Put("Harvester", new Vector3(12, 3, 0)).GetComponent<EnemyHealth>();
		game.Until(() => harvester.animation.IsPlaying("HarvesterAttack"));
		Assert.True(harvester.transform.position.x < 10);
		Assert.True(harvester.animation.transform.forward.x < -0.5f);
		// A 0.2 hit while the attack animation plays leaves 0.6 of health. A later killing blow
		// during an attack reports "attacktiming Harvester 1".
		harvester.Damage(0.2f);
		Assert.Equal(0.6f, harvester.health, 3);

		var position = player.transform.position;
		game.Until(() => health.value < 1);
		// One attack takes 0.25 of the player's health and knocks the player more than one unit
		// away.
		Assert.Equal(0.75f, health.value, 3);
		Assert.Contains("Play_Harv_Attack", game.Sounds);
		Assert.True((player.transform.position - position).magnitude > 1);

		game.Until(() => !harvester.animation.IsPlaying("HarvesterAttack"));
		game.Until(() => harvester.animation.IsPlaying("HarvesterAttack"));
		harvester.Damage(1);
		Assert.Contains("attacktiming Harvester 1", list);
	}

	[Fact]
	public void DestructionAttacksHitOtherEnemiesAndBreakDestructibles()
	{
		var game = Game.OnMap();
		// The crate and the harvester are placed near the giant, and the test waits until the
		// giant's attack has broken the crate and hurt the harvester.
		GameObject.Find("Crate").transform.position = new Vector3(0, 1.5f, -3.5f);
		game.Put("Frost Giant", new Vector3(0, 4, -7));
		var harvester = game.Put("Harvester", new Vector3(2, 3, -3)).GetComponent<EnemyHealth>();
		game.Until(() => GameObject.Find("Crate") == null);
		Assert.Contains("Play_Frost_Attack_Stomp", game.Sounds);
		Assert.Contains("PLAY_OBSTACLEDESTROY", game.Sounds);
		Assert.NotNull(GameObject.Find("Debris(Clone)"));
		Assert.True(harvester.health < 1);
	}

	[Fact]
	public void PhantomsTeleportToAFarPlayerAndExplodeOnDeath()
	{
		var game = Game.OnMap();
		var list = Game.Progress();
		var player = game.Player;
		var phantom = game.Put("Phantom", new Vector3(40, 3, 40)).GetComponent<EnemyHealth>();
		game.Until(() => game.Sounds.Contains("PLAY_PHANTOM_TELEPORT"));
		Assert.True(phantom.GetComponentInChildren<ParticleSystem>().isPlaying);
		// Damage during the teleport leaves the phantom at 1 health, and 1.1 s later it is within
		// 16 units of the player.
		phantom.Damage(0.25f);
		Assert.Equal(1, phantom.health, 3);
		game.Do("wait 1.1");
		Assert.True((phantom.transform.position - player.transform.position).magnitude < 16);

		game.Put("Harvester", phantom.transform.position + new Vector3(3, 0, 0));
		game.Put("Harvester", phantom.transform.position + new Vector3(0, 0, 3));
		// The two harvesters stand 3 units from the phantom, and its death explosion kills both.
		// This is reported as a weapon kill, a multikill and a phantom kill, each with a count of
		// 2.
		phantom.Damage(10);
		Assert.Contains("PLAY_EXPLO", game.Sounds);
		Assert.Contains("weaponkill Phantom 2", list);
		Assert.Contains("multikill 2", list);
		Assert.Contains("phantomkill 2", list);
	}

	[Fact]
	public void HuntersKeepTheirDistanceAndSummonMinions()
	{
		var game = Game.OnMap();
		var list = Game.Progress();
		var player = game.Player;
		var hunter = game.Put("Hunter", new Vector3(10, 5, 10)).GetComponent<EnemyHealth>();
		game.Do("wait 2");
		Assert.True((hunter.transform.position - player.transform.position).magnitude > 20);

		game.Do("wait 3");
		player.transform.position = hunter.transform.position + new Vector3(-10, 0, 0);
		game.Until(() => game.Sounds.Contains("PLAY_HUNTER_SUMMON_LOOP"));
		// During the summon a 1-point hit leaves health at 3 and posts the ineffective sound.
		// After the summon adds three enemies, the same hit takes 2, and the next one reports
		// huntervulnerable.
		hunter.Damage(1);
		Assert.Equal(3, hunter.health);
		Assert.Contains("PLAY_SHOOT_INEFFECTIVE", game.Sounds);
		int enemies = EnemyHealth.Enemies.Count;
		game.Until(() => game.Sounds.Contains("PLAY_HUNTER_SUMMON_COMPLETE"));
		game.Do("wait 0.1");
		Assert.Equal(enemies + 3, EnemyHealth.Enemies.Count);
		hunter.Damage(1);
		Assert.Equal(1, hunter.health);
		hunter.Damage(1);
		Assert.Contains("huntervulnerable 1", list);

		// A hunter killed by 5 damage before it summons is reported under its own event.
		game.Put("Hunter", new Vector3(-30, 5, -30)).GetComponent<EnemyHealth>().Damage(5);
		Assert.Contains("hunterbeforesummon 1", list);
	}

	[Fact]
	public void DeadEnemiesPayDoshDropLootAndGo()
	{
		var game = Game.OnMap();
		var list = Game.Progress();
		var loot = GameObject.FindGameObjectWithTag("GameController").GetComponent<LootDropper>();
		foreach (var entry in loot.entries) foreach (var drop in entry.Drops) drop.Odds = 1;
		int batteries = Object.FindObjectsOfType<Battery>().Length;

		var harvester = game.Put("Harvester", new Vector3(20, 3, 20)).GetComponent<EnemyHealth>();
		harvester.Damage(2);
		Assert.Equal(20, game.Player.dosh);
		Assert.Contains("kill Harvester 1", list);
		Assert.Equal(batteries + 1, Object.FindObjectsOfType<Battery>().Length);
		Assert.Single(Object.FindObjectsOfType<Pistol>());
		Assert.True(harvester.animation.IsPlaying("HarvesterDie"));
		game.Do("wait 0.1");
		Assert.Contains(game.Screen.Split('\n'), l => l.StartsWith("label \"· 20\"") && l.Contains("rgba(1, 0, 0, 0.9"));

		var second = game.Put("Harvester", new Vector3(20, 3, -20)).GetComponent<EnemyHealth>();
		second.Damage(0.5f);
		second.Damage(0.5f);
		// The first harvester, killed by one hit, paid 20 dosh. This one, killed by two 0.5 hits,
		// adds only 10, for a total of 30.
		Assert.Equal(30, game.Player.dosh);
		game.Put("Frost Hound", new Vector3(-20, 3, 20)).GetComponent<EnemyHealth>().Damage(2);
		Assert.Equal(2, list.Count(x => x == "killinarow Harvester 1"));
		Assert.Contains("killinarow Harvester 0", list);
		Assert.Contains("killinarow Frost Hound 1", list);
		// Even with every drop's odds at 1, only the first harvester kill added a battery; the
		// hound and, below, the wave-5 hunter add none.
		Assert.Equal(batteries + 1, Object.FindObjectsOfType<Battery>().Length);

		Game.Spawner.GoTo(5);
		game.Put("Hunter", new Vector3(-20, 5, -20)).GetComponent<EnemyHealth>().Damage(5);
		Assert.Equal(batteries + 1, Object.FindObjectsOfType<Battery>().Length);
		game.Do("wait 3");
		Assert.True(harvester == null);
		Assert.Empty(Object.FindObjectsOfType<DoshLabel>());
	}

	[Fact]
	public void ThePlayerKilledByEnemiesEndsTheGame()
	{
		var game = Game.OnMap();
		// Two harvesters at (4, 3, 4) and (−4, 3, −4) and a giant must kill the player within
		// Until's 600 frames. The Player component is disabled before the Menu loads.
		foreach (var x in new[] { 4, -4 }) game.Put("Harvester", new Vector3(x, 3, x));
		game.Put("Frost Giant", new Vector3(5, 4, -5));
		game.Until(() => game.Screen.Contains("\"Game over\""));
		Assert.Contains("PLAY_MUS_GAMEOVER", game.Sounds);
		Assert.Contains(game.Sounds, s => s.StartsWith("PLAY_DIA_GAMEOVER_"));
		Assert.False(game.Player.enabled);
		game.Until(() => game.Scene == "Menu");
	}
}
