/*
 * Runs the game through the Game test harness and checks its rules by reading the rendered screen
 * text, the current scene or weapon fields. Each test builds a fresh Game, sets state or replays
 * input, then asserts on the result.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class RuleTests
{
	[Fact]
	public void ASavedMissionThatNoLongerExistsIsDroppedAndTheRestKept()
	{
		string path = Path.GetTempFileName();
		try {
			// The quests entry holds this JSON as base64. One active mission no longer exists, so
			// only the roll mission and a harvester mission are expected in the list.
			string save = "{\"counts\":{\"roll_x10@1\":\"4\"},\"active\":[\"gone_x1@1\",\"roll_x10@1\"],\"level\":\"2\",\"currentLevelQuestsCompleted\":\"1\"}";
			File.WriteAllText(path, "{\"quests\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(save)) + "\"}");
			var screen = new Game(path).Screen;
			Assert.Contains("\"Level 3\\n2 Missions to Next Level\"", screen);
			Assert.Contains("label \"Roll 10 times (4/10)\" at (852, 542, 300, 38)", screen);
			Assert.Contains("label \"Kill 10 Harvesters (0/10)\" at (852, 586, 300, 38)", screen);
		} finally {
			// Runs even when an assertion fails.
			File.Delete(path);
		}
	}

	[Fact]
	public void EveryFourLevelsNeedOneMoreMission()
	{
		var game = new Game();
		Quests.CheatLevelUp(9);
		game.Do("wait 0.1");
		Assert.Contains("\"Level 9\\n5 Missions to Next Level\"", game.Screen);
	}

	[Fact]
	public void MergingStopsAtTheMagazineLimitAndKeepsWhatIsLeft()
	{
		var game = Game.OnMap();
		var held = game.Put("Sniper", game.Player.transform.position + new Vector3(3, 0, 0)).GetComponent<Sniper>();
		game.Tap(held.transform.position);
		// After the tap the held sniper has 4 mags. Putting a second sniper at the player merges
		// only one mag, up to 5, and the second keeps 1 mag and 5 ammo.
		held.mags = 4;
		var other = game.Put("Sniper", game.Player.transform.position).GetComponent<Sniper>();
		Assert.Equal(5, held.mags);
		Assert.Equal(1, other.mags);
		Assert.Equal(5, other.ammo);
		Assert.False(other == null);
	}

	[Fact]
	public void DraggingAListScrollsItInsteadOfTappingAndItSpringsBack()
	{
		var game = new Game();
		// A 138-pixel drag must not count as a tap, so the scene stays Menu.
		game.Do("tap 1000 186", "down 178 360", "move 120 360", "move 40 360", "up");
		Assert.Equal("Menu", game.Scene);
		Assert.DoesNotContain("texture map-Outpost at (50, 296", game.Screen);
		game.Do("wait 2");
		Assert.Contains("texture map-Outpost at (50, 296, 256, 128)", game.Screen);
	}
}
