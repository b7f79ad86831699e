/*
 * Holds a sound-event helper, a table of sound IDs and the abstract base class for weapon pickups.
 * Weapon keeps the rounds in the current magazine and the spare magazines, where -1 means
 * unlimited. It runs the reload handshake with UI: StartingReload when the slider is grabbed, then
 * CancelReload or StartReload. Subclasses supply firing, magazine size and reload progress, and
 * Fire wraps the subclass's shot to report quest progress. Pickups arrive through InteractiveItem
 * or trigger contact: a weapon of the same type is merged by Consolidate, otherwise Detach drops
 * the held weapon and Attach takes this one.
 */
using System;
using UnityEngine;

public static class Wwise
{
	public static void Event(uint e, GameObject obj = null)
	{
		AkSoundEngine.PostEvent(e, obj);
	}

	/// <summary>
	/// Null or empty names are skipped, so an unset event string plays nothing.
	/// </summary>
	public static void Event(string e, GameObject obj = null)
	{
		if (!String.IsNullOrEmpty(e))
			AkSoundEngine.PostEvent(e, obj);
	}
}

/// <summary>
/// Numeric IDs that Wwise.Event takes in place of names, grouped as events, game parameters, banks
/// and busses.
/// </summary>
public class AK
{
	public class EVENTS
	{
		public static uint PAUSE = 3092587493U;
		public static uint PLAY_AMB_RAIN = 1174958979U;
		public static uint PLAY_AMB_SNOW = 3007712584U;
		public static uint PLAY_BATTERY_EXPIRE = 2834930149U;
		public static uint PLAY_BATTERY_INSTALL = 2065090257U;
		public static uint PLAY_BATTERY_PICKUP = 2345348468U;
		public static uint PLAY_DIA_GAMEOVER_GHOST = 4054976003U;
		public static uint PLAY_DIA_GAMEOVER_SHINE = 934133607U;
		public static uint PLAY_DIA_GAMESTART_GHOST = 1913617747U;
		public static uint PLAY_DIA_KILLBARK = 1197901633U;
		public static uint PLAY_DIA_WAVESTART_GHOST = 2607818564U;
		public static uint PLAY_DIA_WAVESTART_SHINE = 724499216U;
		public static uint PLAY_EXPLO = 1585154896U;
		public static uint PLAY_FROST_ATTACK = 2227688371U;
		public static uint PLAY_FROST_ATTACK_CHARGE = 505100582U;
		public static uint PLAY_FROST_ATTACK_STOMP = 1780479977U;
		public static uint PLAY_FROST_ATTACK_SWING = 596358452U;
		public static uint PLAY_FROST_ATTACK_SWIPE = 1099687144U;
		public static uint PLAY_FROST_DEATH = 862190835U;
		public static uint PLAY_FROST_FOOT = 1566507175U;
		public static uint PLAY_HARV_ATTACK = 665425046U;
		public static uint PLAY_HARV_DEATH = 3025105932U;
		public static uint PLAY_HARV_RABBLE = 2177944932U;
		public static uint PLAY_HOUND_ATTACK = 181045035U;
		public static uint PLAY_HOUND_BARK = 3769310893U;
		public static uint PLAY_HOUND_DEATH = 3814375259U;
		public static uint PLAY_HUNTER_DEATH = 2682614987U;
		public static uint PLAY_HUNTER_SUMMON_COMPLETE = 155062664U;
		public static uint PLAY_HUNTER_SUMMON_LOOP = 629511027U;
		public static uint PLAY_JET = 2826150807U;
		public static uint PLAY_LVLUP = 1716361963U;
		public static uint PLAY_MISSIONCOMPLETE = 280618453U;
		public static uint PLAY_MUS_AMBIENT = 3516311710U;
		public static uint PLAY_MUS_GAMEOVER = 107692026U;
		public static uint PLAY_MUS_GIANT = 947288189U;
		public static uint PLAY_MUS_MENU = 4249884003U;
		public static uint PLAY_MUS_WAVESTART = 288177703U;
		public static uint PLAY_OBSTACLEDESTROY = 2833934381U;
		public static uint PLAY_PHANTOM_ATTACK = 454599236U;
		public static uint PLAY_PHANTOM_TELEPORT = 3582084665U;
		public static uint PLAY_PLAYER_FOOT = 1324798284U;
		public static uint PLAY_PLAYER_MELEE = 3619611380U;
		public static uint PLAY_PLAYER_ROLL = 2370959289U;
		public static uint PLAY_PURCHASE_COMPLETE = 2941417151U;
		public static uint PLAY_SHOOT_HIT = 381302901U;
		public static uint PLAY_SHOOT_INEFFECTIVE = 210829690U;
		public static uint PLAY_TURRETFIRE = 977529884U;
		public static uint PLAY_UI_CLICK = 1749424733U;
		public static uint PLAY_WEAPON_DRYFIRE = 3370035248U;
		public static uint PLAY_WEAPON_FIRE_PISTOL = 2722226741U;
		public static uint PLAY_WEAPON_FIRE_SHOTGUN = 4047651814U;
		public static uint PLAY_WEAPON_FIRE_SMG = 3697487763U;
		public static uint PLAY_WEAPON_FIRE_SNIPER = 1847803249U;
		public static uint PLAY_WEAPON_PICKUP = 1954136465U;
		public static uint PLAY_WEAPON_RELOAD_PISTOL = 87743144U;
		public static uint PLAY_WEAPON_RELOAD_SHOTGUN = 3582007553U;
		public static uint PLAY_WEAPON_RELOAD_SMG = 2246612516U;
		public static uint PLAY_WEAPON_RELOAD_SNIPER = 2068797140U;
		public static uint RESUME = 953277036U;
		public static uint STOP_ALL = 452547817U;
		public static uint STOP_AMB_RAIN = 344564681U;
		public static uint STOP_AMB_SNOW = 2241280270U;
		public static uint STOP_MUS_AMBIENT = 4169577208U;
		public static uint STOP_MUS_GIANT = 3168457679U;
		public static uint STOP_MUS_MENU = 183729989U;
	}
	public class GAME_PARAMETERS
	{
		public static uint MUSICVOL = 3325673733U;
		public static uint SFXVOL = 3432874653U;
	}
	public class BANKS
	{
		public static uint INIT = 1355168291U;
		public static uint SHINEWWISESOUNDBANK = 1200496744U;
	}
	public class BUSSES
	{
		public static uint MASTER_AUDIO_BUS = 3803692087U;
		public static uint MASTER_SECONDARY_BUS = 805203703U;
		public static uint MUSIC = 3991942870U;
		public static uint NONVO = 217521079U;
		public static uint SFX = 393239870U;
		public static uint VO = 1534528548U;
	}
}

public abstract class Weapon : MonoBehaviour
{
	public enum ReloadState
	{
		Idle,
		Starting,
		Reloading
	}
	/// <summary>
	/// Ray hits on every layer except 2, 9, 10, 11, 13 and 16.
	/// </summary>
	public const int RaycastMask = ~((1 << 16) | (1 << 13) | (1 << 11) | (1 << 10) | (1 << 9) | (1 << 2));
	public const float FireModeMultiplier = 1.3f;
	private const float pickupDelay = 0.25f;
	/// <summary>
	/// Rounds in the current magazine; Start fills it to magSize when startWithFullAmmo is set.
	/// </summary>
	[HideInInspector]
	public int ammo;
	public bool startWithFullAmmo = true;
	/// <summary>
	/// Spare magazines, where -1 means unlimited: canReload accepts -1, the HUD shows infinity, and
	/// Consolidate leaves such a weapon unchanged.
	/// </summary>
	public int mags;
	public string type;
	public TextureProxy bulletIcon;
	public TextureProxy magIcon;
	[HideInInspector]
	public ReloadState state;

	/// <summary>
	/// Set on the first shot fired from a full magazine; Fire compares it with magEmptyTime to
	/// count the "emptymag" quest.
	/// </summary>
	private float fullMagStartTime;

	protected Player player;
	private bool pickupCounted;

	public Transform sprite;

	public abstract int magSize { get; }
	public abstract int maxMags { get; }

	/// <summary>
	/// UI maps values from 0 to 1 onto the slider during the Reloading state.
	/// </summary>
	public abstract float reloadProgress { get; }

	protected abstract void startReload();

	protected abstract float magEmptyTime { get; }

	/// <summary>
	/// Subclasses perform the shot and reduce ammo; Fire compares ammo before and after this call.
	/// </summary>
	protected abstract bool fire(Vector3 target, EnemyHealth enemy, bool critical, bool fireMode);

	public virtual bool canReload
	{
		get { return mags > 0 || mags == -1; }
	}

	void Start()
	{
		if (startWithFullAmmo)
			ammo = magSize;
	}

	/// <summary>
	/// Only changes the state, with no sound and no call to the player, so CancelReload can simply
	/// go back to Idle.
	/// </summary>
	public void StartingReload()
	{
		state = ReloadState.Starting;
	}

	public virtual void CancelReload()
	{
		state = ReloadState.Idle;
		player.StopReload();
	}

	/// <summary>
	/// Does nothing when there are no spare magazines. If the Map's Spawner is still disabled, this
	/// reload switches it on and shows the active quests. A GameObject tagged "Map" with a Spawner
	/// must exist.
	/// </summary>
	public void StartReload()
	{
		if (!canReload)
			return;

		Quests.Add("reload", 1, type);
		var spawner = GameObject.FindGameObjectWithTag("Map").GetComponent<Spawner>();
		if (!spawner.enabled)
		{
			spawner.enabled = true;
			Quests.ShowActive();
		}

		player.StartReload();
		startReload();
	}

	/// <summary>
	/// Moves the spare magazines of w into this weapon, up to maxMags. With maxMags 5, mags 3 and
	/// w.mags 4: m = 2, so mags becomes 5, w.mags becomes 2, and w stays in the world. Leftover
	/// loose rounds in w count as one whole extra magazine. w is destroyed only once it has no
	/// magazines and no rounds left.
	/// </summary>
	public virtual void Consolidate(Weapon w)
	{
		w.CountPickup();
		if (mags == -1)
			return;
		int m = Math.Min(maxMags - mags, w.mags);
		if (m > 0)
			Wwise.Event(AK.EVENTS.PLAY_WEAPON_PICKUP, player.gameObject);
		mags += m;
		w.mags -= m;
		if (w.ammo > 0 && mags < maxMags)
		{
			mags++;
			w.ammo = 0;
		}
		if (w.mags <= 0 && w.ammo == 0)
		{
			Destroy(w.gameObject);
		}
	}

	public virtual void Awake()
	{
		// Interacting with this item equips it when the player holds nothing, merges it into a
		// held weapon of the same type, or otherwise swaps it for the held weapon.
		GetComponent<InteractiveItem>().OnInteract += () =>
		{
			var playerObj = GameObject.FindGameObjectWithTag("Player");
			var player = playerObj.GetComponent<Player>();
			var w = player.weapon;
			if (w == null)
			{
				Attach(player);
			}
			else if (w.GetType() == GetType())
			{
				w.Consolidate(this);
			}
			else
			{
				w.Detach();
				Attach(player);
			}
		};
	}

	/// <summary>
	/// Takes a snapshot of ammo and enemy count around the subclass shot. If the magazine is empty,
	/// a dry-fire sound plays but fire is still called.
	/// </summary>
	public bool Fire(Vector3 target, EnemyHealth enemy, bool critical, bool fireMode)
	{
		Quests.StorageSet("meleeonly", 0);
		int enemyCount = EnemyHealth.Enemies.Count;
		int fullMagAmmo = ammo;
		if (fullMagAmmo == magSize)
		{
			fullMagStartTime = Time.time;
		}
		else if (fullMagAmmo == 0)
		{
			Wwise.Event(AK.EVENTS.PLAY_WEAPON_DRYFIRE, player.gameObject);
		}


		bool fireResult = fire(target, enemy, critical, fireMode);

		// True only when this call used up the last round.
		if (fullMagAmmo > 0 && ammo == 0)
		{
			Quests.Add("noammo", 1, type);

			if (Time.time - fullMagStartTime < magEmptyTime)
			{
				Quests.Add("emptymag", 1, type);
			}
		}

		// Kills are the drop in EnemyHealth.Enemies.Count during the call: 3 enemies before and 1
		// after gives weaponkill +2 and multikill 2, then a Killbark with a 16% chance.
		// UI.Instance must exist at that point.
		int enemyDiff = enemyCount - EnemyHealth.Enemies.Count;
		if (enemyDiff > 0)
		{
			Quests.Add("weaponkill", enemyDiff, type);
			if (enemyDiff > 1)
				Quests.Set("multikill", enemyDiff);
			UI.Instance.Killbark(enemyDiff);
		}

		return fireResult;
	}

	/// <summary>
	/// "weaponpickup" is counted once per weapon instance. "multipleweapons" is counted once per
	/// weapon type, tracked under the storage key "multipleweapons_" followed by the type.
	/// </summary>
	public void CountPickup()
	{
		if (!pickupCounted)
		{
			Quests.Add("weaponpickup", 1);
			pickupCounted = true;
		}

		string key = String.Format("{0}_{1}", "multipleweapons", type);
		if ((Quests.StorageGet(key) as int?) != 1)
		{
			Quests.StorageSet(key, 1);
			Quests.Add("multipleweapons", 1);
		}
	}

	/// <summary>
	/// Turns off physics, colliders and interaction so the weapon follows weaponAttachPoint and
	/// cannot be picked up again. It links both sides, setting player.weapon and this.player.
	/// </summary>
	public void Attach(Player player)
	{
		Wwise.Event(AK.EVENTS.PLAY_WEAPON_PICKUP, player.gameObject);
		CountPickup();
		sprite.localScale = new Vector3(1, 1, 1);
		GetComponent<Rigidbody>().isKinematic = true;
		GetComponent<Rigidbody>().detectCollisions = false;
		GetComponent<SphereCollider>().enabled = false;
		GetComponent<CapsuleCollider>().enabled = false;
		transform.parent = player.weaponAttachPoint;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		GetComponent<InteractiveItem>().enabled = false;
		player.weapon = this;
		this.player = player;
	}

	/// <summary>
	/// Undoes Attach and enlarges the sprite to 2 while the weapon lies on the ground. An empty
	/// weapon with no spare magazines and a non-zero magSize is destroyed instead of dropped.
	/// </summary>
	public void Detach()
	{
		Quests.StorageSet("oneweapon", 0);
		sprite.localScale = new Vector3(2, 2, 2);
		player.GetComponent<Player>().weapon = null;
		GetComponent<SphereCollider>().enabled = true;
		GetComponent<CapsuleCollider>().enabled = true;
		GetComponent<Rigidbody>().isKinematic = false;
		GetComponent<Rigidbody>().detectCollisions = true;
		transform.parent = null;
		transform.rotation = Quaternion.Euler(0, 45, 0);
		transform.localScale = Vector3.one;
		this.player = null;
		GetComponent<InteractiveItem>().enabled = true;

		if (ammo == 0 && mags == 0 && magSize > 0)
			Destroy(gameObject);
	}

	private Rect msgRect
	{
		get { return new Rect(Screen.width * 0.5f - 80, Screen.height * 0.8f, 160, 80); }
	}

	/// <summary>
	/// The colliders are enabled only while the weapon lies on the ground. Touching the player, or
	/// one of the player's direct children, merges it into a held weapon of the same type; any
	/// other type needs an interaction.
	/// </summary>
	protected virtual void OnTriggerEnter(Collider other)
	{
		var obj = other.gameObject;
		GameObject playerObj = null;

		if (obj.tag == "Player")
		{
			playerObj = obj;
		}
		else if (obj.transform.parent != null && obj.transform.parent.gameObject.tag == "Player")
		{
			playerObj = obj.transform.parent.gameObject;
		}

		if (playerObj != null)
		{
			var p = playerObj.GetComponent<Player>();
			var w = p.weapon;
			if (w != null && w.GetType() == GetType())
			{
				w.Consolidate(this);
			}
		}
	}
}
