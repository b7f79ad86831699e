using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Soomla.Store;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started as the host starts it, from scene Init, with the static state a new process would have.
/// </summary>
public class Game
{
	public readonly Host host = new Host(new StringWriter());

	public Game(string prefsPath = null)
	{
		Debug.isDebugBuild = false;
		PlayerPrefs.Path = prefsPath;
		typeof(Quests).GetField("counts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		((HashSet<string>)typeof(StoreInventory).GetField("owned", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Quests.StorageClear();
		CheatConsole.Unlocked = false;
		Tutorial.NextLevel = null;
		Time.timeScale = 1;
		Time.time = Time.unscaledTime = 0;
		UnityEngine.Random.InitState(1);
		AkSoundEngine.posted.Clear();
		host.Start(prefsPath);
		host.Frames(2);
	}

	/// <summary>A game on the free map, started from the menu, once the player has dropped in.</summary>
	public static Game OnMap(string prefsPath = null, bool debugBuild = false)
	{
		var game = new Game(prefsPath);
		Debug.isDebugBuild = debugBuild;
		game.Do("tap 1000 186", "tap 178 360", "wait 1.5", "tap 640 600");
		game.Until(() => game.Player != null && GameObject.Find("PlayerSpawn") == null);
		return game;
	}

	/// <summary>Runs frames until the condition holds, at most ten seconds of them.</summary>
	public void Until(Func<bool> condition)
	{
		for (int i = 0; i < 600 && !condition(); i++) host.Frames(1);
		Assert.True(condition());
	}

	public Player Player {
		get {
			var p = GameObject.FindGameObjectWithTag("Player");
			return p == null ? null : p.GetComponent<Player>();
		}
	}

	/// <summary>GUI coordinates of a point of the world, as the host's commands take them.</summary>
	public string At(Vector3 world)
	{
		var p = Camera.main.WorldToScreenPoint(world);
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", p.x, UnityEngine.Screen.height - p.y);
	}

	public void Tap(Vector3 world)
	{
		Do("tap " + At(world));
	}

	/// <summary>A live copy of one of the map's prefabs (the cheat console lists them all).</summary>
	public GameObject Put(string prefab, Vector3 position, bool runFrame = true)
	{
		var spawns = GameObject.FindGameObjectWithTag("GameController").GetComponent<CheatConsole>().spawns;
		var copy = (GameObject)UnityEngine.Object.Instantiate(spawns.First(s => s.Name == prefab).Prefab, position, Quaternion.identity);
		if (runFrame) host.Frames(1);
		return copy;
	}

	public string Screen { get { return host.Screen(); } }

	public static Spawner Spawner { get { return GameObject.FindGameObjectWithTag("Map").GetComponent<Spawner>(); } }

	/// <summary>Each mission event from now on, as "name[ type] count".</summary>
	public static List<string> Progress()
	{
		var list = new List<string>();
		Quests.OnProgress += (name, count, type, add) => list.Add(name + (type == null ? "" : " " + type) + " " + count);
		return list;
	}

	public string Scene { get { return Application.loadedLevelName; } }

	public void Do(params string[] commands)
	{
		foreach (var c in commands) host.Command(c);
	}

	public void Wait(float seconds)
	{
		host.Command("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	public IEnumerable<string> Sounds { get { return AkSoundEngine.posted.Select(p => p.name ?? Sound(p.id)); } }

	static string Sound(uint id)
	{
		return typeof(AK.EVENTS).GetFields().First(f => (uint)f.GetValue(null) == id).Name;
	}
}
