/*
 * Registers the six scenes with the engine and builds the scenes that are not maps. Init gets the
 * sound-bank loader and an Init script pointed at Menu. Menu gets a camera, the input proxy, a
 * transition, missions, cheats and the main menu. Tutorial gets the input proxy, a transition and
 * the tutorial. The helpers here (Art, Add, MainCamera, Input, Transition, Missions and Cheats)
 * are shared with the map builder in the same partial class, and every GUI script gets the one
 * static skin.
 */
using System.Linq;
using Soomla.Store;
using UnityEngine;

/// <summary>
/// The scenes as code: in Unity they are scene files that create these objects and set these fields. Missing
/// art is a blank texture of a plausible size, named for what it stands for.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// These strings are both the registered scene names and the map names the menu lists, so a
	/// change here changes both. The thumbnails are named "map-" plus the name.
	/// </summary>
	public const string FreeMap = "Outpost", LevelMap = "Glacier", UnlockMap = "Caldera";

	/// <summary>
	/// One skin object is shared by every script that takes a skin, in every scene.
	/// </summary>
	static readonly GUISkin skin = new GUISkin { name = "GameSkin" };

	public static void Register()
	{
		Engine.RegisterScene("Init", Init);
		Engine.RegisterScene("Menu", Menu);
		Engine.RegisterScene("Tutorial", Tutorial);
		// All three maps run the same Map builder, so each builds the same scene under its own
		// name.
		Engine.RegisterScene(FreeMap, Map);
		Engine.RegisterScene(LevelMap, Map);
		Engine.RegisterScene(UnlockMap, Map);
	}

	public static TextureProxy Art(string name, int width, int height)
	{
		// Only the proxy's normal texture is set: a blank Texture2D of the given size, carrying
		// the given name.
		return new TextureProxy { normal = new Texture2D(width, height) { name = name } };
	}

	static T Add<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	static void Init()
	{
		Add<AkMemBankLoader>("WwiseGlobal");
		Add<Init>("Init").menuLevel = "Menu";
	}

	static Camera MainCamera()
	{
		var camera = Add<Camera>("Main Camera");
		// Camera.main finds the camera by the MainCamera tag, and Host's Screen relies on
		// Camera.main to place objects on screen.
		camera.gameObject.tag = "MainCamera";
		return camera;
	}

	/// <summary>Created first, so that every script sees this frame's touches.</summary>
	static void Input()
	{
		Add<GlobalInputProxy>("GlobalInputProxy");
	}

	static MapTransition Transition(GameObject on)
	{
		var transition = on.AddComponent<MapTransition>();
		transition.skin = skin;
		transition.flame = Art("flame", 128, 128);
		return transition;
	}

	static Quests Missions(GameObject on)
	{
		var quests = on.AddComponent<Quests>();
		quests.skin = skin;
		// The format items {0} to {3} in these descriptions are left for Quests to fill.
		quests.descriptions = new[] {
			Mission("kill", "Kill {1} {0}s ({2}/{1})"),
			Mission("roll", "Roll {1} times ({2}/{1})"),
			Mission("attacktiming", "Kill {1} {0}s during their attack ({2}/{1})"),
			Mission("reload", "Reload the {0} {1} times ({2}/{1})"),
			Mission("neardeath", "Recover from near death {1} times ({2}/{1})"),
			Mission("weaponkill", "Kill {1} enemies with the {0} ({2}/{1})"),
			Mission("melee", "Kill {1} {0}s with melee ({2}/{1})"),
			Mission("noammo", "Empty the {0} {1} times ({2}/{1})"),
			Mission("dosh", "Earn {1} dosh in one game ({2}/{1})"),
			Mission("surviveto", "Survive to wave {3}"),
			Mission("weaponpickup", "Pick up {1} weapons ({2}/{1})"),
			Mission("meleecombo", "Kill {1} enemies in one roll"),
			Mission("totalwaves", "Play {1} waves ({2}/{1})"),
			Mission("emptymag", "Empty a {0} magazine fast {1} times ({2}/{1})"),
			Mission("shotguninterrupt", "Interrupt {1} attacks with the Shotgun ({2}/{1})"),
			Mission("huntervulnerable", "Kill {1} Hunters right after a summon ({2}/{1})"),
			Mission("meleeonly", "Clear a wave with melee only"),
			Mission("multipleweapons", "Use {1} weapons in one wave ({2}/{1})"),
			Mission("hunterbeforesummon", "Kill {1} Hunters before they summon ({2}/{1})"),
			Mission("nomelee", "Clear a wave without melee"),
			Mission("killinarow", "Kill {1} {0}s in a row ({2}/{1})"),
			Mission("oneweapon", "Clear a wave with one weapon"),
			Mission("multikill", "Kill {1} enemies at once"),
			Mission("phantomkill", "Kill {1} enemies with one Phantom's blast"),
		};
		return quests;
	}

	static Quests.Description Mission(string name, string description)
	{
		return new Quests.Description { name = name, description = description };
	}

	static CheatConsole Cheats(GameObject on)
	{
		var cheats = on.AddComponent<CheatConsole>();
		cheats.skin = skin;
		return cheats;
	}

	static void Menu()
	{
		MainCamera();
		Input();
		var menu = new GameObject("Menu");
		Transition(menu);
		Missions(menu);
		Cheats(menu);
		var main = menu.AddComponent<MainMenu>();
		main.skin = skin;
		main.showOnStart = true;
		main.fade = Art("fade", 64, 512);
		main.fadeVertical = Art("fadeVertical", 512, 64);
		main.fadeCenter = Art("fadeCenter", 64, 512);
		main.hero = Art("hero", 512, 256);
		main.maps = new[] {
			new MainMenu.Map { name = FreeMap, minLevel = 1, unlockedByDefault = true, thumbnail = Art("map-" + FreeMap, 256, 128) },
			new MainMenu.Map { name = LevelMap, minLevel = 3, unlockedByDefault = true, thumbnail = Art("map-" + LevelMap, 256, 128) },
			new MainMenu.Map { name = UnlockMap, minLevel = 1, thumbnail = Art("map-" + UnlockMap, 256, 128) },
		};
		// The menu gets one IAP per non-consumable item of ShineAssets, taking its name, item id
		// and market price. Its thumbnail is named "tier-" plus the item id.
		main.iaps = new ShineAssets().GetNonConsumableItems().Select(item => new MainMenu.IAP {
			name = item.Name,
			id = item.ItemId,
			cost = item.PurchaseType.MarketItem.Price,
			thumbnail = Art("tier-" + item.ItemId, 128, 128),
		}).ToArray();
		main.credits = new[] {
			"Game design, art and code: the development team",
			"Sound: the audio team, with Wwise",
			"Store: Soomla",
			"Tweens: iTween",
			"Thank you for playing!",
		};
		main.donateText = "Unlock every map and support the game.";
	}

	static void Tutorial()
	{
		Input();
		var tutorial = new GameObject("Tutorial");
		Transition(tutorial);
		tutorial.AddComponent<Tutorial>().skin = skin;
	}
}
