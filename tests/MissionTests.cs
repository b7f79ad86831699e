/*
 * Checks the mission system through play and through direct Quests calls. Kills advance the active
 * missions, and completed missions raise the level. Per-wave missions are credited when the next
 * wave starts, progress survives in the prefs file, and the cheat console drives all of it in
 * debug builds.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MissionTests
{
	const string Cheat = "tap 1238 514";

	static void kill(Game game, string type, int count)
	{
		// Each enemy gets its own Put, which runs a frame before the 10-point hit, and the 0.6 s
		// wait runs once for the whole batch.
		for (int i = 0; i < count; i++) game.Put(type, new Vector3(30, 3, 30)).GetComponent<EnemyHealth>().Damage(10);
		game.Do("wait 0.6");
	}

	[Fact]
	public void PlayAdvancesTheActiveMissionsAndRaisesTheLevel()
	{
		var game = Game.OnMap();
		kill(game, "Harvester", 4);
		kill(game, "Frost Hound", 1);
		// The harvester mission label is not shown after four of its kills and one hound kill. The
		// fifth kill shows it at 5/10, and six seconds later it is hidden again.
		Assert.DoesNotContain("Kill 10 Harvesters", game.Screen);
		kill(game, "Harvester", 1);
		Assert.Contains("label \"Kill 10 Harvesters (5/10)\" at (490, 74, 300, 38)\n", game.Screen);
		game.Do("wait 6");
		Assert.DoesNotContain("Kill 10 Harvesters", game.Screen);

		kill(game, "Harvester", 5);
		Assert.Contains("PLAY_MISSIONCOMPLETE", game.Sounds);
		var screen = game.Screen;
		Assert.Contains("label \"Kill 10 Harvesters (10/10)\" at (490, 74, 300, 38) rgba(1, 1, 0, 1)", screen);
		Assert.Contains("label \"Kill 5 Harvesters during their attack (0/5)\"", screen);

		// Ten rolls and five attack-timing kills finish the other two listed missions, and
		// together with the harvester mission they reach level 2.
		for (int i = 0; i < 10; i++) Quests.Add("roll");
		Quests.Add("attacktiming", 5, "Harvester");
		Assert.Contains("PLAY_LVLUP", game.Sounds);
		Assert.Equal(2, Quests.Level);
		game.Do("wait 0.7");
		Assert.Contains("\"Level 2 reached!\"", game.Screen);
	}

	[Fact]
	public void MissionsWaitForTheirWaveAndPerWaveOnesAreCreditedWhenTheNextStarts()
	{
		var game = Game.OnMap();
		Quests.CheatForce("oneweapon");
		game.Do("wait 0.6");
		Assert.Contains(game.Screen.Split('\n'), l => l.StartsWith("label \"Clear a wave with one weapon (wave 5+)\"") && l.EndsWith("rgba(1, 0, 0, 1)"));
		Game.Spawner.GoTo(5);
		// The key ends in @5, its wave. Reaching wave 5 gives no credit, and starting wave 6
		// credits it.
		Assert.Equal(0, Quests.GetCount("oneweapon_x1@5"));
		Game.Spawner.GoTo(6);
		Assert.Equal(1, Quests.GetCount("oneweapon_x1@5"));
		Assert.Contains("PLAY_MISSIONCOMPLETE", game.Sounds);
	}

	[Fact]
	public void ProgressIsSavedAcrossRunsAndADamagedSaveStartsOver()
	{
		string path = Path.GetTempFileName();
		try {
			var game = Game.OnMap(path);
			kill(game, "Harvester", 10);
			Quests.CheatLevelUp(3);

			game = new Game(path);
			var screen = game.Screen;
			// The second Game reads the same prefs file, so it shows level 3 with that level's
			// missions at zero.
			Assert.Contains("\"Level 3\\n3 Missions to Next Level\"", screen);
			Assert.Contains("\"Roll 10 times (0/10)\"", screen);
			Assert.Contains("\"Kill 5 Harvesters during their attack (0/5)\"", screen);

			// A save whose quests entry does not restore sends the next game back to level 1.
			File.WriteAllText(path, "{\"quests\":\"bm90IGpzb24=\"}");
			game = new Game(path);
			Assert.Contains("\"Level 1\\n3 Missions to Next Level\"", game.Screen);
		} finally {
			File.Delete(path);
		}
	}

	[Fact]
	public void TheCheatConsoleRunsOnlyInDebugBuilds()
	{
		var game = Game.OnMap();
		game.Do(Cheat);
		Assert.DoesNotContain("\"Cheat\"", game.Screen);

		game = Game.OnMap(null, true);
		game.Do(Cheat);
		// Opening the console pauses time, and the typed command resumes it.
		Assert.Equal(0, Time.timeScale);
		Assert.Contains("textfield \"\"", game.Screen);
		game.Do("type wave 3");
		Assert.Equal(1, Time.timeScale);
		Assert.True(Game.Spawner.enabled);
		game.Do(Cheat, "type wave 3", "wait 0.1");
		Assert.Equal(3, Game.Spawner.CurrentWave);

		game.Do(Cheat, "type dosh 50", Cheat, "type dosh lots", Cheat, "type level 4");
		// "dosh lots" is not a number, so the dosh stays at 50.
		Assert.Equal(50, game.Player.dosh);
		Assert.Equal(4, Quests.Level);
		game.Do(Cheat, "type quest weaponpickup", Cheat, "type complete weaponpickup");
		Assert.Equal(5, Quests.GetCount("weaponpickup_x5@1"));
		game.Do(Cheat, "type resetquests");
		Assert.Equal(1, Quests.Level);

		int enemies = EnemyHealth.Enemies.Count;
		RaycastHit hit;
		Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(640, 540)), out hit);
		game.Do(Cheat, "type harvester", "wait 0.1");
		Assert.Equal(enemies + 1, EnemyHealth.Enemies.Count);
		var dropped = EnemyHealth.Enemies.Last().transform.position;
		// The spawned harvester lands within 2 units, measured across the ground, of the point
		// under screen position (640, 540).
		Assert.True(new Vector2(dropped.x - hit.point.x, dropped.z - hit.point.z).magnitude < 2);

		Engine.LoadLevel("Menu");
		game.Do("wait 0.1", Cheat, "type unlock");
		Assert.DoesNotContain("Unlock Full Game", game.Screen);
		Assert.True(CheatConsole.Unlocked);
	}
}
