/*
 * Builds everything one map scene holds and is run for all three map scenes. It first makes the
 * effect, weapon, battery and enemy prefabs, then the GameController with its missions, loot table
 * and cheat spawns, the camera, the ground, the Spawner with its five waves, the player drop-in,
 * placed pickups, shop stands, a turret and scenery. Small helpers make named objects, child
 * parts, colliders and animation clips. The prefab builders stack: Pickup sits under Weapon and
 * Battery, Enemy under Melee and Hunter, and Melee under Phantom. Prefabs are built before
 * anything that refers to them, because their references go into loot entries, waves, stands and
 * cheat spawns.
 */
using UnityEngine;

/// <summary>
/// The maps: ground, the Map-tagged Spawner, the GameController, the camera, the drop-in, the player, enemies,
/// weapons, the shop, a turret, batteries and the small effects. The three maps share this one builder.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The player lands here: the drop-in hangs 30 units above this point, its Point child sits
	/// back on it, and the camera is placed from it.
	/// </summary>
	public static readonly Vector3 SpawnPoint = new Vector3(0, 3, 0);
	/// <summary>
	/// This is the camera's position relative to the spawn point. From SpawnPoint (0, 3, 0) the
	/// camera starts at (-30, 43, -30) and looks along (30, -40, 30), which points down and toward
	/// +x and +z, straight at the spawn point.
	/// </summary>
	public static readonly Vector3 CameraOffset = new Vector3(-30, 40, -30);

	/// <summary>
	/// A clip carries only a name, a length and a wrap mode. The default Once plays the clip a
	/// single time, and Loop is passed for idle, walk and run cycles.
	/// </summary>
	static AnimationClip Clip(string name, float length, WrapMode wrapMode = WrapMode.Once)
	{
		return new AnimationClip { name = name, length = length, wrapMode = wrapMode };
	}

	/// <summary>
	/// This is an extension method so that events chain on a new clip, as in Clip("DropIn",
	/// 2.5f).Event(1.5f, "Spawn"). Unity sends the named function to scripts on the object that
	/// holds the Animation.
	/// </summary>
	static AnimationClip Event(this AnimationClip clip, float time, string function)
	{
		clip.AddEvent(new AnimationEvent { time = time, functionName = function });
		return clip;
	}

	/// <summary>
	/// Each clip is registered under its own name, so a later lookup such as footsteps["GiantWalk"]
	/// works only if it matches the name given to Clip.
	/// </summary>
	static Animation Animated(GameObject on, params AnimationClip[] clips)
	{
		var animation = on.AddComponent<Animation>();
		foreach (var clip in clips) animation.AddClip(clip, clip.name);
		return animation;
	}

	/// <summary>
	/// Makes a bare named object in world space. The layer defaults to Constants.Default; ground,
	/// obstacles and interactive objects pass their own.
	/// </summary>
	static GameObject Thing(string name, Vector3 position, int layer = Constants.Default)
	{
		var g = new GameObject(name);
		g.transform.position = position;
		g.layer = layer;
		return g;
	}

	/// <summary>
	/// A part copies its parent's layer, so a model or trigger under an enemy or the player stays
	/// on that object's layer.
	/// </summary>
	static GameObject Part(GameObject parent, string name, Vector3 localPosition)
	{
		var g = Engine.Child(parent, name);
		g.transform.localPosition = localPosition;
		g.layer = parent.layer;
		return g;
	}

	/// <summary>A live copy of a prefab, named as a placed object is.</summary>
	static GameObject Place(GameObject prefab, Vector3 position)
	{
		// Unity adds a "(Clone)" suffix to the copy's name; setting the name back to the prefab's
		// reads like an object placed in a scene.
		var g = (GameObject)Object.Instantiate(prefab, position, Quaternion.identity);
		g.name = prefab.name;
		return g;
	}

	/// <summary>
	/// The collider is returned so the caller can set its size or radius, as the ground and the
	/// crate do.
	/// </summary>
	static T Collider<T>(GameObject on, bool trigger = false) where T : Collider
	{
		var c = on.AddComponent<T>();
		c.isTrigger = trigger;
		return c;
	}

	static SphereCollider Sphere(GameObject on, float radius, bool trigger)
	{
		var c = Collider<SphereCollider>(on, trigger);
		c.radius = radius;
		return c;
	}

	static CapsuleCollider Capsule(GameObject on, float radius, float height)
	{
		var c = Collider<CapsuleCollider>(on);
		c.radius = radius;
		c.height = height;
		return c;
	}

	static GameObject Effect(string name, float lifetime)
	{
		// The particle system is started at build time, and DelayedSuicide gets the lifetime in
		// seconds: 1.5 for the explosion, 2 for debris, 1 for the others.
		var effect = Engine.Prefab(name);
		effect.AddComponent<ParticleSystem>().Play();
		effect.AddComponent<DelayedSuicide>().delay = lifetime;
		return effect;
	}

	static void Map()
	{
		var explosion = Effect("Explosion", 1.5f);
		var splat = Effect("Splat", 1);
		var dust = Effect("LandingDust", 1);
		var debris = Effect("Debris", 2);

		// The numbers are the magazine counts handed to each weapon.
		var pistol = Weapon<Pistol>("Pistol", 2);
		var sniper = Weapon<Sniper>("Sniper", 2);
		var battery = Battery(explosion);

		// The arguments after the type are health, speed, size, the death sound, the death
		// particles and the single attack. Size scales mass and reach: the Frost Giant at 2 gets
		// mass 8 and attack radius 8, while the hound at 0.6 gets mass 0.216 and attack radius
		// 2.4.
		var harvester = Melee("Harvester", 1, 8, 1, "Play_Harv_Death", splat,
			new MeleeAI.Attack { animation = Clip("HarvesterAttack", 1), damages = new[] { 0.5f }, minDot = 0.3f, wwiseEvent = "Play_Harv_Attack", wwiseDelay = 0.2f, damage = 0.25f, knockBack = 5 });
		var hound = Melee("Frost Hound", 0.6f, 14, 0.8f, "Play_Hound_Death", splat,
			new MeleeAI.Attack { animation = Clip("HoundAttack", 0.8f), moveSpeed = 15, damages = new[] { 0.4f }, minDot = 0.5f, wwiseEvent = "Play_Hound_Attack", wwiseDelay = 0.1f, damage = 0.15f, knockBack = 3 });
		var giant = Melee("Frost Giant", 6, 5, 2, "Play_Frost_Death", splat,
			new MeleeAI.Attack { animation = Clip("GiantStomp", 2), damages = new[] { 0.8f, 1.4f }, destruction = true, minDot = 0, wwiseEvent = "Play_Frost_Attack_Stomp", wwiseDelay = 0.6f, damage = 0.4f, knockBack = 30, postDelay = 1 });
		// The giant's Animation lives on its Model child, not on the root, so SoundTrigger goes on
		// that child for the TriggerSound event to reach it.
		var footsteps = giant.GetComponent<EnemyHealth>().animation;
		footsteps.gameObject.AddComponent<SoundTrigger>().wwiseEvent = "Play_Frost_Foot";
		// The clip is called GiantWalk because Melee drops the "Frost " prefix when naming clips.
		// The event fires halfway through each 1 s walk cycle.
		footsteps["GiantWalk"].clip.Event(0.5f, "TriggerSound");
		// The Hunter is built after the harvester because its summoned minion is the harvester
		// prefab.
		var phantom = Phantom(explosion, splat);
		var hunter = Hunter(harvester, splat);

		// The GameController comes first: its GlobalInputProxy runs before every other script.
		var controller = Thing("GameController", Vector3.zero);
		controller.tag = "GameController";
		controller.AddComponent<GlobalInputProxy>();
		var death = controller.AddComponent<PlayerDeath>();
		death.skin = skin;
		// "Menu" is the scene name registered in Register.
		death.mainMenuLevel = "Menu";
		Missions(controller);
		var loot = controller.AddComponent<LootDropper>();
		loot.doshLabel = Engine.Prefab("DoshLabel");
		loot.doshLabel.AddComponent<DoshLabel>().skin = skin;
		// Each Name is spelled exactly as the type given to the enemy builders. The numbers that
		// follow are dosh, one-hit dosh, max wave and whether only one drop is allowed, then the
		// drops with their odds. For example, a harvester has 0.1 for a battery and 0.05 for a
		// pistol.
		loot.entries = new[] {
			Loot("Harvester", 10, 20, 0, true, Drop(battery, 0.1f), Drop(pistol, 0.05f)),
			Loot("Frost Hound", 15, 30, 0, true, Drop(sniper, 0.05f)),
			Loot("Frost Giant", 100, 200, 0, false, Drop(battery, 0.5f), Drop(sniper, 0.5f)),
			Loot("Phantom", 25, 50, 0, true),
			Loot("Hunter", 50, 100, 4, true, Drop(battery, 0.3f)),
		};
		var tracers = controller.AddComponent<BulletTracers>();
		tracers.tracePrefab = Engine.Prefab("Tracer");
		// The tracer prefab's LineRenderer starts out disabled.
		tracers.tracePrefab.AddComponent<LineRenderer>().enabled = false;
		tracers.lightPrefab = Engine.Prefab("ShotLight");
		tracers.lightPrefab.AddComponent<Light>();
		var cheats = Cheats(controller);
		// The cheat spawns reuse the same prefab objects as the waves, the loot and the placed
		// pickups.
		cheats.spawns = new[] {
			Spawn("Harvester", harvester), Spawn("Frost Hound", hound), Spawn("Frost Giant", giant), Spawn("Phantom", phantom),
			Spawn("Hunter", hunter), Spawn("Pistol", pistol), Spawn("Sniper", sniper), Spawn("Battery", battery),
		};
		Transition(controller);
		controller.AddComponent<Preloader>().prefabs = new[] { explosion, splat, dust, debris };

		var camera = MainCamera();
		camera.transform.position = SpawnPoint + CameraOffset;
		camera.transform.rotation = Quaternion.LookRotation(-CameraOffset);
		camera.gameObject.AddComponent<PlayerCamera>();

		// A 400 by 400 box two units thick, centred at y -1, so its top face is the y 0 plane that
		// everything below is placed on.
		var ground = Thing("Ground", new Vector3(0, -1, 0), Constants.Walkable);
		Collider<BoxCollider>(ground).size = new Vector3(400, 2, 400);

		var sun = Thing("Sun", new Vector3(0, 50, 0)).AddComponent<Light>();
		var map = Thing("Spawner", Vector3.zero);
		map.tag = "Map";
		var spawner = map.AddComponent<Spawner>();
		// The spawner starts disabled, so no wave begins when the scene loads.
		spawner.enabled = false;
		spawner.skin = skin;
		spawner.light = sun;
		// Entry arguments are prefab, count, delay and interval, then whether to spawn together
		// and whether to play music. Only the fifth wave's giant turns music on.
		spawner.waves = new[] {
			Wave(Entry(harvester, 3, 3, 1.5f)),
			Wave(Entry(harvester, 4, 3, 1), Entry(hound, 2, 8, 1)),
			Wave(Entry(phantom, 2, 3, 2, false), Entry(harvester, 3, 6, 1)),
			Wave(Entry(hunter, 1, 3, 0), Entry(hound, 3, 6, 1)),
			Wave(Entry(giant, 1, 3, 0, true, true), Entry(harvester, 4, 8, 1)),
		};
		// Three Respawn-tagged points sit 70 units out on both axes. Each gets a RandomSound that
		// posts the harvester rabble at intervals of 8 to 20 s.
		foreach (var p in new[] { new Vector3(70, 3, 70), new Vector3(-70, 3, 70), new Vector3(70, 3, -70) }) {
			var point = Thing("SpawnPoint", p);
			point.tag = "Respawn";
			point.AddComponent<SpawnPoint>();
			var rabble = point.AddComponent<RandomSound>();
			rabble.wwiseEvent = "Play_Harv_Rabble";
			rabble.minInterval = 8;
			rabble.maxInterval = 20;
		}

		// The drop-in starts at (0, 33, 0). Its Point child at local (0, -30, 0) lands back on
		// SpawnPoint.
		var drop = Thing("PlayerSpawn", SpawnPoint + new Vector3(0, 30, 0));
		var spawn = drop.AddComponent<PlayerSpawn>();
		spawn.prefab = Player(dust);
		spawn.point = Part(drop, "Point", new Vector3(0, -30, 0)).transform;
		// The 2.5 s DropIn clip calls Spawn at 1.5 s and Done at its end. Making it the default
		// clip lets the Animation play it without a name.
		var animation = Animated(drop, Clip("DropIn", 2.5f).Event(1.5f, "Spawn").Event(2.5f, "Done"));
		animation.clip = animation["DropIn"].clip;

		// Placed pickups stand at y 1, one unit above the ground's top face.
		Place(pistol, new Vector3(6, 1, 0)).GetComponent<Pistol>().mags = -1;
		Place(sniper, new Vector3(-8, 1, 12));
		Place(battery, new Vector3(-15, 1, -5));
		// The stands sell the given prefab at the given cost: the sniper for 150 and the battery
		// for 50.
		Stand("Sniper Stand", new Vector3(20, 1, -10), sniper, 150);
		Stand("Battery Stand", new Vector3(-10, 1, 20), battery, 50);
		Turret(new Vector3(25, 0, 25));

		// A 3-unit cube centred at y 1.5 rests on the y 0 ground. It is on the Obstacle layer, and
		// its Destructible gets the debris effect.
		var crate = Thing("Crate", new Vector3(15, 1.5f, 15), Constants.Obstacle);
		Collider<BoxCollider>(crate).size = new Vector3(3, 3, 3);
		crate.AddComponent<Destructible>().particles = debris;

		// The scenery is a beacon spinning over the spawn point, a river whose UVs scroll at 0.2 a
		// second, and a flag. The flag's clip goes both to LoopUnloopedAnimation, with a 3 s
		// delay, and to its Animation.
		var beacon = Thing("Beacon", SpawnPoint).AddComponent<Rotator>();
		beacon.speed = new Vector3(0, 1, 0);
		var river = Thing("River", new Vector3(-40, 0, -40));
		river.AddComponent<MeshRenderer>();
		river.AddComponent<UVScroller>().speed = new Vector2(0, 0.2f);
		var flag = Thing("Flag", new Vector3(10, 0, -20));
		var wave = flag.AddComponent<LoopUnloopedAnimation>();
		wave.clip = Clip("FlagWave", 2);
		wave.delay = 3;
		Animated(flag, wave.clip);
	}

	/// <summary>A thing that lies on the ground to be picked up: a body, a trigger for its reach, falls away off the map.</summary>
	static GameObject Pickup(string name, float reach, float height)
	{
		var prefab = Engine.Prefab(name);
		prefab.layer = Constants.EnemyIgnore;
		// A Rigidbody with two colliders: a trigger sphere whose radius is the reach, and a solid
		// capsule of radius 0.5 and the given height for the body.
		prefab.AddComponent<Rigidbody>();
		Sphere(prefab, reach, true);
		Capsule(prefab, 0.5f, height);
		prefab.AddComponent<DestroyOnFall>();
		return prefab;
	}

	static GameObject Weapon<T>(string type, int mags) where T : Weapon
	{
		// A weapon has a reach of 4 and a height of 1.5. The one type string names the prefab, the
		// prompt, the weapon and its icons, such as PistolBullet (8 by 24) and PistolMag (32 by
		// 32).
		var prefab = Pickup(type, 4, 1.5f);
		var item = prefab.AddComponent<InteractiveItem>();
		item.prompt = type;
		item.skin = skin;
		var weapon = prefab.AddComponent<T>();
		weapon.type = type;
		weapon.mags = mags;
		weapon.bulletIcon = Art(type + "Bullet", 8, 24);
		weapon.magIcon = Art(type + "Mag", 32, 32);
		weapon.sprite = Part(prefab, "Sprite", Vector3.zero).transform;
		// The Sprite child is scaled to twice its size on every axis.
		weapon.sprite.localScale = new Vector3(2, 2, 2);
		return prefab;
	}

	static GameObject Battery(GameObject explosion)
	{
		// A battery has a smaller reach of 2 and a height of 1.2 to the weapons' 4 and 1.5.
		var prefab = Pickup("Battery", 2, 1.2f);
		var battery = prefab.AddComponent<Battery>();
		battery.explosion = explosion;
		battery.throwSpeed = 25;
		return prefab;
	}

	/// <summary>The parts every enemy has: body, path finder, a model with its clips, health.</summary>
	static EnemyHealth Enemy(string type, float health, float speed, float size, string deathEvent, GameObject splat, params AnimationClip[] clips)
	{
		var prefab = Engine.Prefab(type);
		prefab.layer = Constants.Enemy;
		// Size scales the whole body. Mass is size cubed, the capsule has radius 1.5 × size and
		// height 4 × size, and the death offset sinks 3 × size. A size 2 giant therefore has mass
		// 8, radius 3, height 8 and sinks 6.
		prefab.AddComponent<Rigidbody>().mass = size * size * size;
		Capsule(prefab, 1.5f * size, 4 * size);
		var controller = prefab.AddComponent<RigidbodyController>();
		controller.maxSpeed = speed;
		controller.maxAcceleration = 1;
		prefab.AddComponent<NormalPathFinder>();
		// The renderer and the Animation go on the Model child, so callers reach the clips through
		// enemy.animation rather than through the root.
		var model = Part(prefab, "Model", Vector3.zero);
		var enemy = prefab.AddComponent<EnemyHealth>();
		enemy.type = type;
		enemy.health = health;
		enemy.sprite = model.AddComponent<SkinnedMeshRenderer>();
		enemy.animation = Animated(model, clips);
		// The last clip is taken as the death animation, so every caller must pass its Die clip
		// last, as Melee and Hunter do.
		enemy.deathAnimations = new[] { clips[clips.Length - 1] };
		enemy.deathOffset = new Vector3(0, -3 * size, 0);
		enemy.kinematicAfterDeath = true;
		enemy.deathParticleSystem = splat;
		enemy.wwiseDeathEvent = deathEvent;
		return enemy;
	}

	static GameObject Melee(string type, float health, float speed, float size, string deathEvent, GameObject splat, MeleeAI.Attack attack)
	{
		// Clip names drop the "Frost " prefix: "Frost Hound" gives HoundIdle, HoundWalk and
		// HoundDie. The attack clip keeps the name its caller gave it.
		string name = type.Replace("Frost ", "");
		AnimationClip idle = Clip(name + "Idle", 2, WrapMode.Loop), walk = Clip(name + "Walk", 1, WrapMode.Loop);
		var enemy = Enemy(type, health, speed, size, deathEvent, splat, idle, walk, attack.animation, Clip(name + "Die", 1.5f));
		var ai = enemy.gameObject.AddComponent<MeleeAI>();
		ai.animation = enemy.animation;
		ai.idleAnimations = new[] { idle };
		ai.walkAnimations = new[] { walk };
		ai.attacks = new[] { attack };
		ai.aggroMinDot = 0.5f;
		// Reach grows with size: 4 for the harvester, 2.4 for the hound, 8 for the giant.
		ai.attackRadius = 4 * size;
		return enemy.gameObject;
	}

	static GameObject Phantom(GameObject explosion, GameObject splat)
	{
		var prefab = Melee("Phantom", 1.5f, 10, 1, "Play_Harv_Death", splat,
			new MeleeAI.Attack { animation = Clip("PhantomAttack", 1), damages = new[] { 0.6f }, minDot = 0.3f, wwiseEvent = "Play_Phantom_Attack", wwiseDelay = 0.3f, damage = 0.3f, knockBack = 5 });
		// A Phantom is a size 1 melee enemy with 1.5 health, plus a Phantom script with teleport
		// intervals of 4 to 8, a teleport time of 1 and a radius of 15.
		var phantom = prefab.AddComponent<Phantom>();
		phantom.explosion = explosion;
		phantom.minTeleportInterval = 4;
		phantom.maxTeleportInterval = 8;
		phantom.teleportTime = 1;
		phantom.teleportRadius = 15;
		phantom.teleportParticles = Part(prefab, "TeleportParticles", Vector3.zero).AddComponent<ParticleSystem>();
		return prefab;
	}

	static GameObject Hunter(GameObject minion, GameObject splat)
	{
		AnimationClip idle = Clip("HunterIdle", 2, WrapMode.Loop), walk = Clip("HunterWalk", 1, WrapMode.Loop);
		AnimationClip summon = Clip("HunterSummon", 1, WrapMode.Loop), post = Clip("HunterPostSummon", 2);
		// The Hunter uses BeastMaster in place of MeleeAI. HunterDie comes last so that Enemy
		// takes it as the death animation.
		var enemy = Enemy("Hunter", 3, 10, 1.2f, "Play_Hunter_Death", splat, idle, walk, summon, post, Clip("HunterDie", 2));
		var hunter = enemy.gameObject.AddComponent<BeastMaster>();
		hunter.animation = enemy.animation;
		hunter.sprite = enemy.animation.gameObject;
		hunter.idleAnimations = new[] { idle };
		hunter.walkAnimations = new[] { walk };
		hunter.summoningAnimations = new[] { summon };
		hunter.postSummonAnimations = new[] { post };
		hunter.summoningParticles = Part(enemy.gameObject, "SummoningParticles", Vector3.zero).AddComponent<ParticleSystem>();
		// The minion is whatever prefab is passed in, which in Map is the harvester.
		hunter.spawnPrefab = minion;
		return enemy.gameObject;
	}

	static GameObject Player(GameObject dust)
	{
		var prefab = Engine.Prefab("Player");
		prefab.tag = "Player";
		prefab.layer = Constants.Player;
		prefab.AddComponent<Rigidbody>();
		// A capsule of radius 1.5 and height 6, centred on the root, so its bottom is at local y
		// -3.
		Capsule(prefab, 1.5f, 6);
		prefab.AddComponent<RigidbodyController>();
		var model = Part(prefab, "Model", Vector3.zero);
		var health = prefab.AddComponent<PlayerHealth>();
		health.sprite = model.AddComponent<SkinnedMeshRenderer>();
		// The damage material is a plain red one named Damage.
		health.damageMaterial = new Material { name = "Damage", color = Color.red };
		// The HUD comes before Player, so that the pause, fire-mode and slider touches are its own.
		var ui = prefab.AddComponent<UI>();
		ui.skin = skin;
		ui.damageOverlay = Art("damageOverlay", 1280, 720);
		ui.downArrow = Art("downArrow", 32, 32);
		ui.pause = Art("pause", 64, 64);
		ui.fireModeButton = Art("fireModeButton", 96, 96);
		ui.slider = Art("slider", 80, 24);
		ui.ghost = Art("ghost", 128, 128);
		var pause = prefab.AddComponent<PauseMenu>();
		pause.skin = skin;
		pause.title = "Paused";
		pause.fade = Art("fade", 64, 512);
		pause.mainMenuLevel = "Menu";
		var player = prefab.AddComponent<Player>();
		health.player = player;
		player.sprite = model;
		player.waist = Part(model, "Waist", new Vector3(0, 0.5f, 0)).transform;
		// The hands sit one unit up and forward on either side of the model, and the battery slot
		// sits 2.5 units behind on the back.
		player.weaponAttachPoint = Part(model, "RightHand", new Vector3(1, 1, 1)).transform;
		player.leftHand = Part(model, "LeftHand", new Vector3(-1, 1, 1)).transform;
		player.batteryAttachPoint = Part(model, "Back", new Vector3(0, 2, -2.5f)).transform;
		player.landingParticles = dust;
		player.trailPrefab = Engine.Prefab("Trail");
		player.trailPrefab.AddComponent<LineRenderer>();
		player.targetPrefab = Engine.Prefab("Target");
		player.targetPrefab.AddComponent<MeshRenderer>();
		// At local y -2.9 the compass sits 0.1 above the capsule's bottom. Its Arrow is placed 4
		// units ahead along the compass's local z.
		player.compass = Part(prefab, "Compass", new Vector3(0, -2.9f, 0));
		Part(player.compass, "Arrow", new Vector3(0, 0, 4)).AddComponent<MeshRenderer>();
		var melee = Part(prefab, "MeleeDamager", Vector3.zero);
		// The melee damager is a trigger sphere of radius 3 around the player.
		Sphere(melee, 3, true);
		player.playerMeleeDamager = melee.AddComponent<PlayerMeleeDamager>();
		// The weapon clips carry the same Pistol and Sniper prefixes that are passed as type to
		// Weapon.
		player.animation = Animated(prefab, Clip("Land", 0.6f), Clip("Roll", 0.5f), Clip("Die", 1.5f),
			Clip("Idle", 2, WrapMode.Loop), Clip("RunFootsteps", 0.8f, WrapMode.Loop), Clip("RunLeftFootsteps", 0.8f, WrapMode.Loop),
			Clip("RunRightFootsteps", 0.8f, WrapMode.Loop), Clip("RunBackwardFootsteps", 0.8f, WrapMode.Loop),
			Clip("PistolIdle", 2, WrapMode.Loop), Clip("PistolRun", 0.8f, WrapMode.Loop), Clip("PistolFire", 0.2f), Clip("PistolReload", 1),
			Clip("SniperIdle", 2, WrapMode.Loop), Clip("SniperRun", 0.8f, WrapMode.Loop), Clip("SniperFire", 0.5f), Clip("SniperReload", 1.5f));
		return prefab;
	}

	static void Stand(string name, Vector3 position, GameObject prefab, int cost)
	{
		var stand = Thing(name, position, Constants.EnemyIgnore);
		// A trigger sphere of radius 6 on the EnemyIgnore layer. Unlike a weapon, the stand's
		// InteractiveItem gets a skin but no prompt.
		Sphere(stand, 6, true);
		stand.AddComponent<InteractiveItem>().skin = skin;
		var buy = stand.AddComponent<BuyStand>();
		buy.prefab = prefab;
		buy.cost = cost;
	}

	static void Turret(Vector3 position)
	{
		var turret = Thing("Turret", position, Constants.EnemyIgnore);
		// The turret's trigger sphere has radius 8.
		Sphere(turret, 8, true);
		turret.AddComponent<InteractiveItem>().skin = skin;
		var t = turret.AddComponent<Turret>();
		t.gyroscope = Part(turret, "Gyroscope", new Vector3(0, 3, 0)).transform;
		// The muzzle is a child of the gyroscope, 1.5 units ahead of it, so it turns with the
		// gyroscope.
		t.muzzle = Part(t.gyroscope.gameObject, "Muzzle", new Vector3(0, 0, 1.5f)).transform;
		t.battery = Part(turret, "BatterySlot", new Vector3(0, 1, -1)).transform;
		t.maxRadius = 40;
		t.rotationSpeed = 5;
		var levels = new Turret.Level[3];
		for (int i = 0; i < levels.Length; i++) {
			var mesh = Part(turret, "Level" + (i + 1), Vector3.zero);
			mesh.AddComponent<MeshRenderer>();
			// Level i + 1 fires clip TurretFire(i + 1) with interval 0.6 / (i + 1) and cost 100 ×
			// i, which gives intervals 0.6, 0.3 and 0.2 and costs 0, 100 and 200.
			levels[i] = new Turret.Level { animation = Clip("TurretFire" + (i + 1), 0.1f), interval = 0.6f / (i + 1), meshes = new[] { mesh }, cost = 100 * i };
		}
		t.levels = levels;
		// The Animation needs all three level clips, so each level can play its own.
		t.animation = Animated(turret, levels[0].animation, levels[1].animation, levels[2].animation);
	}

	static LootDropper.Drop Drop(GameObject prefab, float odds)
	{
		return new LootDropper.Drop { Prefab = prefab, Odds = odds };
	}

	static LootDropper.Entry Loot(string name, int dosh, int oneHitDosh, int maxWave, bool onlyOneDrop, params LootDropper.Drop[] drops)
	{
		return new LootDropper.Entry { Name = name, Dosh = dosh, OneHitDosh = oneHitDosh, MaxWave = maxWave, OnlyOneDrop = onlyOneDrop, Drops = drops };
	}

	static CheatConsole.Spawn Spawn(string name, GameObject prefab)
	{
		return new CheatConsole.Spawn { Name = name, Prefab = prefab };
	}

	static Spawner.Wave Wave(params Spawner.Entry[] entries)
	{
		return new Spawner.Wave { Entries = entries };
	}

	/// <summary>
	/// By default an entry spawns together and plays no music. MusicDelay is always 1.
	/// </summary>
	static Spawner.Entry Entry(GameObject prefab, int count, float delay, float interval, bool together = true, bool music = false)
	{
		return new Spawner.Entry { Prefab = prefab, Count = count, Delay = delay, Interval = interval, SpawnTogether = together, Music = music, MusicDelay = 1 };
	}
}
