/*
 * Taps the menu's buttons at fixed GUI coordinates named by the constants, then checks the scene
 * and the labels listed by the host's Screen. map(i) and tier(i) give the x of the i-th card in a
 * row at y 360: map(1) taps 178 + 272 = 450 and tier(1) taps 114 + 144 = 258.
 */
using Soomla.Store;
using UnityEngine;
using Xunit;

public class MenuTests
{
	const string Start = "tap 1000 186", Unlock = "tap 1000 236", FireAndIce = "tap 1000 286", Credits = "tap 1000 336";
	const string Back = "tap 208 102", GotIt = "tap 640 600";

	static string map(int i) { return string.Format("tap {0} 360", 178 + 272 * i); }
	static string tier(int i) { return string.Format("tap {0} 360", 114 + 144 * i); }

	[Fact]
	public void StartWaitsForTheBankThenLoadsTheMenu()
	{
		var game = new Game();
		Assert.Equal("Menu", game.Scene);
		Assert.False(Init.retina);

		// A 1920-wide screen makes Init set retina with a multiplier of 1.5. The finally block
		// restores width 1280 and both statics, which the Game constructor does not reset, so
		// later tests start unscaled.
		UnityEngine.Screen.width = 1920;
		try {
			Engine.LoadLevel("Init");
			game.host.Frames(1);
			Assert.True(Init.retina);
			Assert.Equal(1.5f, Init.retinaMultiplier);
			Assert.Equal("Init", game.Scene);
		} finally {
			UnityEngine.Screen.width = 1280;
			Init.retinaMultiplier = 1;
			Init.retina = false;
		}
		// The scene is still Init after one frame and becomes the Menu after the next.
		game.host.Frames(1);
		Assert.Equal("Menu", game.Scene);
	}

	[Fact]
	public void MenuShowsTheButtonsLevelAndMissionsAndOpensTheFreeMapThroughTheTutorial()
	{
		var game = new Game();
		var screen = game.Screen;
		foreach (var button in new[] { "Start", "Unlock Full Game", "Fire and Ice", "Credits" }) Assert.Contains("\"" + button + "\"", screen);
		Assert.Contains("\"Level 1\\n3 Missions to Next Level\"", screen);
		Assert.Contains("\"Kill 10 Harvesters (0/10)\"", screen);
		Assert.Contains("\"Roll 10 times (0/10)\"", screen);

		game.Do(Start);
		screen = game.Screen;
		Assert.Contains("\"Glacier\\n(level 3)\"", screen);
		Assert.Contains("\"Caldera\\n(unlock required)\"", screen);
		// Glacier needs level 3 and Caldera needs an unlock, so neither tap leaves the Menu.
		game.Do(map(1), map(2), "wait 2");
		Assert.Equal("Menu", game.Scene);

		game.Do(map(0), "wait 1.5");
		Assert.Equal("Tutorial", game.Scene);
		Assert.Contains("\"Got it\"", game.Screen);
		game.Do(GotIt, "wait 1.05");
		Assert.Contains("\"Loading...\"", game.Screen);
		game.Do("wait 0.2");
		Assert.Equal(Scenes.FreeMap, game.Scene);
	}

	[Fact]
	public void UnlockOffersTheTiersAndTheStoreAnswersUnpaid()
	{
		var game = new Game();
		game.Do(Unlock);
		var screen = game.Screen;
		Assert.Contains("\"Bronze Donor\\n$0.99\"", screen);
		Assert.Contains("\"Platinum Donor\\n$19.99\"", screen);

		game.Do(tier(1));
		Assert.Contains("\"Loading...\"", game.Screen);
		game.Do("wait 0.5");
		// The store answers the purchase as cancelled half a second later, and Caldera stays
		// locked.
		Assert.Contains("\"Purchase cancelled.\"", game.Screen);
		game.Do(Back, Start);
		Assert.Contains("(unlock required)", game.Screen);
	}

	[Fact]
	public void AnOwnedTierUnlocksTheGameAndShowsItsThumbnail()
	{
		var game = new Game();
		StoreInventory.MarkOwned(ShineAssets.SILVER_ITEM_ID);
		StoreInventory.MarkOwned(ShineAssets.GOLD_ITEM_ID);
		Engine.LoadLevel("Menu");
		game.Do("wait 0.1");
		var screen = game.Screen;
		Assert.DoesNotContain("Unlock Full Game", screen);
		Assert.Contains("texture tier-gold.product.id", screen);

		game.Do(Start);
		Assert.Contains("\"Caldera\"", game.Screen);
		game.Do(map(2), "wait 1.5");
		Assert.Equal("Tutorial", game.Scene);
	}

	[Fact]
	public void CreditsAndEveryListGoBackToTheButtons()
	{
		var game = new Game();
		game.Do(Credits);
		var screen = game.Screen;
		Assert.Contains("\"Thank you for playing!\"", screen);
		Assert.Contains("\"Back\"", screen);
		foreach (var list in new[] { Credits, Start, Unlock }) {
			game.Do(list, Back);
			Assert.Contains("\"Fire and Ice\"", game.Screen);
		}
	}

	[Fact]
	public void FireAndIceOpensTheGameSite()
	{
		var game = new Game();
		// Application.openedURLs keeps entries from earlier tests, so the index is read before the
		// tap.
		int opened = Application.openedURLs.Count;
		game.Do(FireAndIce);
		Assert.Equal("http://game-site.example", Application.openedURLs[opened]);
	}

	[Fact]
	public void TutorialWithNoMapChosenGoesBackToTheMenu()
	{
		var game = new Game();
		Engine.LoadLevel("Tutorial");
		// The Game constructor clears Tutorial.NextLevel, so this tutorial has no map to open and
		// returns to the Menu.
		game.Do("wait 0.1", GotIt, "wait 1.5");
		Assert.Equal("Menu", game.Scene);
	}
}
