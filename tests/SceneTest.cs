/*
 * Base class for tests that build scene objects, step the world and check what happened. The
 * constructor clears the world, creates a tagged stat manager and subscribes to the static message
 * events so that each one lands as a text line in the events list. Dispose removes those handlers.
 * The helpers build floors, pickups and a player with their saved settings, then read back the
 * player's sprites. Probe records the names of the messages sent to the object it sits on.
 */
using System.Collections.Generic;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scenes of the game's scripts on the engine stand-in, as the example does, and steps them.
/// Each test starts from a cleared world.
/// </summary>
public abstract class SceneTest : System.IDisposable
{
	/// <summary>
	/// Kept inactive, so models and effect prefabs made under it are inactive in the hierarchy and
	/// never run as live scene objects.
	/// </summary>
	protected readonly GameObject prefabs;
	/// <summary>
	/// Holds one line per message, in firing order: "name value" for stat changes, "scene X",
	/// "round end" or "PimpDroid".
	/// </summary>
	protected readonly List<string> events = new List<string>();
	protected StatManagerScript stats;

	protected SceneTest()
	{
		// The world is cleared before anything is made, so objects left by an earlier test can't
		// take part.
		Host.Clear();
		prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		stats = Make("StatManager").AddComponent<StatManagerScript>();
		stats.gameObject.tag = "StatManager";
		// These events are static, so Dispose must remove the handlers. Otherwise later tests
		// would still write into this instance's list.
		MessageManagerScript.StatChangedEventList += Record;
		MessageManagerScript.RoundEndEventList += RecordRoundEnd;
		MessageManagerScript.SceneChangeEventList += Record;
		MessageManagerScript.PimpDroidSpawnedEventList += RecordPimpDroid;
	}

	public void Dispose()
	{
		MessageManagerScript.StatChangedEventList -= Record;
		MessageManagerScript.RoundEndEventList -= RecordRoundEnd;
		MessageManagerScript.SceneChangeEventList -= Record;
		MessageManagerScript.PimpDroidSpawnedEventList -= RecordPimpDroid;
	}

	void Record(string name, float val) { events.Add(name + " " + val); }
	void Record(string sceneName) { events.Add("scene " + sceneName); }
	void RecordRoundEnd() { events.Add("round end"); }
	void RecordPimpDroid() { events.Add("PimpDroid"); }

	/// <summary>
	/// Rounds to whole fixed steps. For example, with a fixedDeltaTime of 0.02, 0.5 seconds gives
	/// 25 steps.
	/// </summary>
	protected static void Seconds(float seconds) { Host.Step(Mathf.RoundToInt(seconds / Time.fixedDeltaTime)); }

	protected static GameObject Make(string name, float x = 0f, float y = 0f, GameObject parent = null)
	{
		GameObject obj = new GameObject(name);
		// The parent is set first and the world position after, so the object sits at (x, y)
		// whatever its parent is.
		if (parent != null) obj.transform.parent = parent.transform;
		obj.transform.position = new Vector3(x, y, 0f);
		return obj;
	}

	protected static GameObject Block(string layer, float x0, float x1, float top = 0f, float height = 2f)
	{
		// The top edge is at top and the box spans x0 to x1. With x0 = -5, x1 = 5, top 0 and
		// height 2, the centre is (0, -1) and the size is 10 by 2.
		GameObject obj = Make(layer, (x0 + x1) * 0.5f, top - height * 0.5f);
		obj.layer = LayerMask.NameToLayer(layer);
		obj.AddComponent<BoxCollider>().size = new Vector3(x1 - x0, height, 1f);
		return obj;
	}

	/// <summary>A pickup holding one upgrade group, saved at the given level (0: locked).</summary>
	protected GameObject Pickup(string group, int level, float x, float y = 1f)
	{
		// Level 0 saves nothing, so a value already saved for the group stays. Group "G" at level
		// 2 saves "Ride_Upg_G2".
		if (level > 0) EncryptedPlayerPrefs.SetString("Ride_Upg_" + group, "Ride_Upg_" + group + level);
		GameObject item = Make("Pickup", x, y);
		// The item stays inactive while it is set up, so its scripts wake only once
		// m_UpgradeGroupList is in place.
		item.SetActive(false);
		item.tag = "Pickup";
		item.AddComponent<BoxCollider>().isTrigger = true;
		item.AddComponent<AudioSource>();
		item.AddComponent<ItemCollectScript>();
		UpgradeCollectScript.UpgradeGroupInfo info = new UpgradeCollectScript.UpgradeGroupInfo();
		info.m_UpgradeName = group;
		info.m_VisualRef = Make(group + "Model", 0f, 0f, prefabs).transform;
		info.m_ShowVisuals = info.m_HideVisuals = new GameObject[0];
		// Five upgrade entries, each left at its defaults.
		info.m_UpgradeList = new UpgradeCollectScript.UpgradeInfo[5];
		for (int i = 0; i < 5; i++) info.m_UpgradeList[i] = new UpgradeCollectScript.UpgradeInfo();
		item.AddComponent<UpgradeCollectScript>().m_UpgradeGroupList = new[] { info };
		item.SetActive(true);
		return item;
	}

	/// <summary>The player at x = 0 standing on y = 0, with the saved character and board.</summary>
	protected PlayerScript Player(string character = "", string board = "", float y = 0.5f)
	{
		EncryptedPlayerPrefs.SetString("Ride_Upg_Choose_Char", character);
		EncryptedPlayerPrefs.SetString("Ride_Upg_Choose_Board", board);
		GameObject obj = Make("Player", 0f, y);
		obj.AddComponent<BoxCollider>();
		obj.AddComponent<Rigidbody>();
		PlayerScript player = obj.AddComponent<PlayerScript>();
		player.m_RideResList = new[] { Resource("Ride", "Char_Ride"), Resource("PimpDroid", "Char_PimpDroid") };
		player.m_BoardResList = new[] { Resource("Basic", "Board_Basic"), Resource("Tig", "Board_Tig"), Resource("Eye", "Board_Eye"),
			Resource("HH", "Board_HH"), Resource("W", "Board_W"), Resource("Leop", "Board_Leop") };
		player.m_BoostEffectPrefab = Make("BoostEffect", 0f, 0f, prefabs).transform;
		player.m_BoostEffectPrefab.gameObject.AddComponent<ParticleEmitter>();
		player.m_SlideStartEffectPrefab = Make("SlideStartEffect", 0f, 0f, prefabs).transform;
		// The player treats ground on any of these three layers as floor.
		player.m_FloorMask = (1 << LayerMask.NameToLayer("RunOn")) | (1 << LayerMask.NameToLayer("SlideOn")) | (1 << LayerMask.NameToLayer("DeathVolume"));
		player.m_JumpSoundRef = Make("JumpSound");
		// Any jump sound messages sent to this object are collected in the Probe's got list.
		player.m_JumpSoundRef.AddComponent<Probe>();
		return player;
	}

	static PlayerScript.UpgradeResourceInfo Resource(string upgrade, string resource)
	{
		return new PlayerScript.UpgradeResourceInfo { m_UpgradeName = upgrade, m_ResourceName = resource };
	}

	/// <summary>The player's rider ("Char_") or board ("Board_") sprite.</summary>
	protected static tk2dAnimatedSprite Sprite(PlayerScript player, string prefix)
	{
		// Only direct children are searched, and the first name with the prefix wins. Clip and
		// BoardShown expect such a child to exist.
		foreach (Transform child in player.transform)
			if (child.gameObject.name.StartsWith(prefix)) return child.GetComponent<tk2dAnimatedSprite>();
		return null;
	}

	protected static string Clip(PlayerScript player) { return Sprite(player, "Char_").clipName; }

	protected static bool BoardShown(PlayerScript player) { return Sprite(player, "Board_").renderer.enabled; }
}

/// <summary>Stands in for the scene's sound objects and coin items: it notes the messages it gets.</summary>
public class Probe : MonoBehaviour
{
	/// <summary>
	/// Message names in the order they arrived. A repeated message appears once per call.
	/// </summary>
	public readonly List<string> got = new List<string>();

	void OnPlaySound() { got.Add("OnPlaySound"); }
	void OnStartMagnetTracking() { got.Add("OnStartMagnetTracking"); }
	void OnUpgradeCredit() { got.Add("OnUpgradeCredit"); }
	void OnDoubleCredit() { got.Add("OnDoubleCredit"); }
}
