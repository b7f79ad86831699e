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
		PlayerPrefs.Path = prefsPath;
		typeof(Quests).GetField("counts", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		((HashSet<string>)typeof(StoreInventory).GetField("owned", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		Quests.StorageClear();
		CheatConsole.Unlocked = false;
		Tutorial.NextLevel = null;
		Time.timeScale = 1;
		Debug.isDebugBuild = false;
		UnityEngine.Random.InitState(1);
		AkSoundEngine.posted.Clear();
		Engine.Errors.Clear();
		host.Start(prefsPath);
		host.Frames(2);
	}

	public string Screen { get { return host.Screen(); } }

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
