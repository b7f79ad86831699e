/*
 * Checks that effects run over frame time and that short-lived objects leave the scene. It covers
 * the free map's preload objects, its looping beacon, river and flag, shot tracers and lights,
 * crate debris, and objects placed far below the map. Sounds are checked by the names of the
 * events posted to the sound engine record.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectTests
{
	[Fact]
	public void TheMapsLoopingEffectsRun()
	{
		var game = new Game();
		Engine.LoadLevel(Scenes.FreeMap);
		Assert.Equal(4, GameObject.FindGameObjectsWithTag("Preload").Length);
		game.Do("wait 0.05");
		Assert.Empty(GameObject.FindGameObjectsWithTag("Preload"));

		var beacon = GameObject.Find("Beacon").transform;
		var river = GameObject.Find("River").GetComponent<Renderer>().material;
		var flag = GameObject.Find("Flag").GetComponent<Animation>();
		game.Do("wait 1");
		// The beacon's forward must equal (sin t, 0, cos t) for the current Time.time, to three
		// decimals; at t = 1 that is about (0.84, 0, 0.54).
		Assert.Equal(0, (beacon.forward - new Vector3(Mathf.Sin(Time.time), 0, Mathf.Cos(Time.time))).magnitude, 3);
		Assert.Equal(0.2f, river.mainTextureOffset.y, 1);
		Assert.False(flag.IsPlaying("FlagWave"));
		game.Until(() => flag.IsPlaying("FlagWave"));
		game.Until(() => !flag.IsPlaying("FlagWave"));
		game.Until(() => flag.IsPlaying("FlagWave"));

		game.Put("Frost Giant", new Vector3(40, 4, 40));
		game.Do("wait 20");
		Assert.Contains("Play_Harv_Rabble", game.Sounds);
		Assert.Contains("Play_Frost_Foot", game.Sounds);
	}

	[Fact]
	public void TracersAndLightsFadeAndShortLivedThingsGo()
	{
		var game = Game.OnMap();
		game.Tap(GameObject.Find("Pistol").transform.position);
		game.Do("down 88 632 1", "down " + game.At(new Vector3(10, 0, -10)));
		// Sixteen tracers exist after a single shot, and the one enabled after the next shot is
		// the same instance, so shots reuse these objects.
		var tracers = Object.FindObjectsOfType<LineRenderer>().Where(l => l.name == "Tracer(Clone)").ToList();
		Assert.Equal(16, tracers.Count);
		var first = tracers.Single(t => t.enabled);
		Assert.Contains(Object.FindObjectsOfType<Light>(), l => l.enabled && l.name == "ShotLight(Clone)");
		game.Do("up", "wait 0.2");
		Assert.DoesNotContain(tracers, t => t.enabled);
		Assert.DoesNotContain(Object.FindObjectsOfType<Light>(), l => l.enabled && l.name == "ShotLight(Clone)");
		game.Do("down " + game.At(new Vector3(-10, 0, 10)));
		Assert.Same(first, tracers.Single(t => t.enabled));
		game.Do("up", "up 1");

		var crate = GameObject.Find("Crate");
		crate.GetComponent<Destructible>().Destroy();
		game.Do("wait 0.1");
		// This uses == rather than Assert.Null because a destroyed Unity object equals null only
		// through Unity's overloaded operator.
		Assert.True(crate == null);
		Assert.Contains("PLAY_OBSTACLEDESTROY", game.Sounds);
		var debris = GameObject.Find("Debris(Clone)");
		Assert.Equal(0, (debris.transform.position - new Vector3(15, 1.5f, 15)).magnitude, 3);
		game.Do("wait 2");
		Assert.True(debris == null);

		var falling = game.Put("Sniper", new Vector3(0, -50, 0));
		Assert.True(falling == null);
	}
}
