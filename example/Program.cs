// The start: a short host for the game's scripts over the engine stand-in. It lays out the saved
// data and a scene as the game would, steps frames, gives the input and the messages that parts of
// the game not in this code would give (taps, round start, the level's death volumes and brake zone),
// and prints what happens.
using UnityEngine;

class Program
{
	/// <summary>
	/// Every object made through Make hangs under one of these roots. Prefabs stays inactive for
	/// the whole run, so its children are only templates: their scripts never wake, and Instantiate
	/// copies them as parentless objects whose scripts do.
	/// </summary>
	static readonly GameObject scene = new GameObject("Scene"), prefabs = new GameObject("Prefabs");

	static GameObject Make(string name, GameObject root, float x, float y)
	{
		GameObject obj = new GameObject(name);
		// Parenting comes before the position, and the parent setter keeps the world position, so
		// x and y end up as world coordinates whatever the root's placement.
		obj.transform.parent = root.transform;
		obj.transform.position = new Vector3(x, y, 0f);
		return obj;
	}

	/// <summary>A block whose top is at y = top, from x0 to x1.</summary>
	static GameObject Block(string name, string layer, float x0, float x1, float top)
	{
		// The box is 2 high and centered on the object, so placing it 1 below top puts its upper
		// face at top: Block("RunOn1", "RunOn", -5, 60, 0) sits at (27.5, -1) with size 65 by 2
		// and spans y -2 to 0.
		GameObject obj = Make(name, scene, (x0 + x1) * 0.5f, top - 1f);
		// The layer number is what the player's m_FloorMask selects blocks by.
		obj.layer = LayerMask.NameToLayer(layer);
		obj.AddComponent<BoxCollider>().size = new Vector3(x1 - x0, 2f, 1f);
		return obj;
	}

	static Transform Effect(string name)
	{
		// The emitter sits on a template under the inactive prefabs root; the player's fields take
		// only its Transform.
		GameObject obj = Make(name, prefabs, 0f, 0f);
		obj.AddComponent<ParticleEmitter>();
		return obj.transform;
	}

	static GameObject Pickup(string name, float x)
	{
		// At y = 1 with a 1 by 2 trigger, the pickup spans y 0 to 2 and stands on ground whose top
		// is 0.
		GameObject obj = Make(name, scene, x, 1f);
		obj.tag = "Pickup";
		BoxCollider box = obj.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(1f, 2f, 1f);
		// ItemCollectScript copies this model onto the pickup when it turns active and is
		// collected only while m_VisualRef is set; the scene is still inactive here, so the copy
		// is made once the scene is turned on.
		obj.AddComponent<ItemCollectScript>().m_VisualRef = Make(name + "Model", prefabs, 0f, 0f).transform;
		return obj;
	}

	static UpgradeCollectScript.UpgradeGroupInfo Group(string name, int levels)
	{
		UpgradeCollectScript.UpgradeGroupInfo group = new UpgradeCollectScript.UpgradeGroupInfo();
		group.m_UpgradeName = name;
		group.m_VisualRef = Make(name + "Model", prefabs, 0f, 0f).transform;
		// Empty arrays, so the group has no visuals to show or hide.
		group.m_ShowVisuals = new GameObject[0];
		group.m_HideVisuals = new GameObject[0];
		group.m_Clip = new AudioClip { name = name + "Sound" };
		// One entry more than levels, each filled so none is null: Group("Boost", 2) gives three
		// entries, indices 0 to 2.
		group.m_UpgradeList = new UpgradeCollectScript.UpgradeInfo[levels + 1];
		for (int i = 0; i <= levels; i++) group.m_UpgradeList[i] = new UpgradeCollectScript.UpgradeInfo();
		return group;
	}

	static StatQuestManagerScript.StatQuestInfo Quest(string stat, string prefix, float desired, string suffix, bool oneShot, bool oneRound)
	{
		StatQuestManagerScript.StatQuestInfo quest = new StatQuestManagerScript.StatQuestInfo();
		quest.m_StatName = stat;
		quest.m_ResetStatName = string.Empty;
		quest.m_DisplayPrefix = prefix;
		quest.m_DesiredValue = desired;
		quest.m_DisplaySuffix = suffix;
		quest.m_OneShot = oneShot;
		quest.m_OneRound = oneRound;
		return quest;
	}

	static PlayerScript.UpgradeResourceInfo Resource(string upgrade, string resource)
	{
		return new PlayerScript.UpgradeResourceInfo { m_UpgradeName = upgrade, m_ResourceName = resource };
	}

	/// <summary>
	/// The scene is inactive while buttons are made, so the script's Awake and OnEnable wait until
	/// the scene is turned on.
	/// </summary>
	static GameObject Button<T>(string name) where T : MonoBehaviour, new()
	{
		GameObject obj = Make(name, scene, 0f, 0f);
		obj.AddComponent<T>();
		return obj;
	}

	static void PrintQuests(tk2dTextMesh[] questTexts)
	{
		// Reads exactly three slots, so the array must hold at least three texts.
		for (int i = 0; i < 3; i++) System.Console.WriteLine("quest " + i + ": " + questTexts[i].text);
	}

	static void Main()
	{
		// Both roots go inactive before anything is added: AddComponent wakes a script at once
		// only on an active object, so every script below has its fields filled before its Awake
		// and OnEnable run.
		prefabs.SetActive(false);
		scene.SetActive(false);

		// Saved data, as the game's shop would leave it.
		EncryptedPlayerPrefs.SetString("Ride_Upg_Choose_Char", "CharPimpDroid");
		EncryptedPlayerPrefs.SetString("Ride_Upg_Choose_Board", "BoardTig");
		EncryptedPlayerPrefs.SetString("Ride_Upg_Boost", "Ride_Upg_Boost2");
		EncryptedPlayerPrefs.SetString("Ride_Upg_Magnet", "Ride_Upg_Magnet1");
		EncryptedPlayerPrefs.SetString("Ride_Upg_Credit", "Ride_Upg_Credit1");
		// The pref effect made below reads this key through m_PrefName, and the end of Main prints
		// the key again.
		EncryptedPlayerPrefs.SetFloat("Ride_MaxSlide", 49f);
		for (int i = 0; i < 3; i++) PlayerPrefs.SetInt("Ride_StatQuest" + i + "_Index", i);

		GameObject camera = Make("Camera", scene, 0f, 0f);
		camera.AddComponent<Camera>();
		camera.AddComponent<Camera2DSortScript>();

		GameObject rail = Make("Rail", prefabs, 0f, 0f);
		GameObject section = Make("LevelSection", scene, 0f, 0f);
		section.AddComponent<LevelSectionCollapseRailsScript>().m_RailPrefab = rail;
		// Two rails at x 0 and 10, y 3, each with a Collision child one unit above it; the
		// printout after the first step lists the section's children, these and any the section
		// script adds.
		for (int i = 0; i < 2; i++) Make("Collision", Make("Rail", section, 10f * i, 3f), 10f * i, 4f);

		// The ground leaves two gaps, 260 to 275 and 560 to 575, where the player can fall.
		Block("RunOn1", "RunOn", -5f, 60f, 0f);
		Block("SlideOn", "SlideOn", 60f, 160f, 0f);
		Block("RunOn2", "RunOn", 160f, 260f, 0f);
		Block("RunOn3", "RunOn", 275f, 560f, 0f);
		Block("RunOn4", "RunOn", 575f, 1000f, 0f);
		// Each volume is 15 wide and centered in a gap, so it fills it exactly, with its top 4
		// below the ground: 267.5 plus or minus 7.5 covers 260 to 275, spanning y -6 to -4.
		foreach (float x in new[] { 267.5f, 567.5f })
		{
			GameObject volume = Block("DeathVolume", "DeathVolume", x - 7.5f, x + 7.5f, -4f);
			volume.tag = "DeathVolume";
			volume.GetComponent<BoxCollider>().isTrigger = true;
		}

		StatManagerScript stats = Make("StatManager", scene, 0f, 0f).AddComponent<StatManagerScript>();
		// FindGameObjectWithTag matches this tag, giving the first active object that carries it.
		stats.gameObject.tag = "StatManager";
		GameObject questMan = Make("StatQuestManager", scene, 0f, 0f);
		questMan.tag = "StatQuestManager";
		// Four quests for three text slots; by the last two Quest arguments, FlipCount and
		// SlideCount are one-shot and Score is one-round.
		questMan.AddComponent<StatQuestManagerScript>().m_StatQuestList = new[] {
			Quest("Distance", "Ride", 300f, " m", false, false),
			Quest("FlipCount", "Flip for", 250f, " points", true, false),
			Quest("Score", "Score", 100000f, " in a round", false, true),
			Quest("SlideCount", "Slide", 3f, " times", true, false) };
		tk2dTextMesh[] questTexts = new tk2dTextMesh[3];
		for (int i = 0; i < 3; i++)
		{
			GameObject text = Make("QuestText" + i, scene, 0f, 0f);
			questTexts[i] = text.AddComponent<tk2dTextMesh>();
			StatQuestTextScript quest = text.AddComponent<StatQuestTextScript>();
			quest.m_QuestIndex = i;
			quest.m_SceneEndName = string.Empty;
			quest.m_UpdateSummary = true;
			// Each effect and sound object is a child of its text, so it turns on with the scene;
			// the sound object's MessageLog prints any OnPlaySound it is sent.
			quest.m_StaticEffectRef = Make("Highlight" + i, text, 0f, 0f);
			quest.m_StaticEffectRef.AddComponent<ParticleSystem>();
			quest.m_CompleteEffectRef = Make("CompleteEffect" + i, text, 0f, 0f);
			quest.m_CompleteEffectRef.AddComponent<ParticleSystem>();
			quest.m_CompleteSoundRef = Make("CompleteSound" + i, text, 0f, 0f);
			quest.m_CompleteSoundRef.AddComponent<MessageLog>();
		}

		// burst and loop are kept so the end of Main can print whether each is playing.
		PlayerPrefEffectScript prefEffect = Make("MaxSlideEffect", scene, 0f, 0f).AddComponent<PlayerPrefEffectScript>();
		prefEffect.m_PrefName = "Ride_MaxSlide";
		prefEffect.m_EffectRef = Make("Burst", prefEffect.gameObject, 0f, 0f);
		ParticleSystem burst = prefEffect.m_EffectRef.AddComponent<ParticleSystem>();
		prefEffect.m_LoopingEffectRef = Make("Loop", prefEffect.gameObject, 0f, 0f);
		ParticleSystem loop = prefEffect.m_LoopingEffectRef.AddComponent<ParticleSystem>();

		GameObject tutorial = Button<TutorialIntroScript>("TutorialIntro");
		GameObject checkin = Button<HeyZapCheckinScript>("CheckinButton");
		checkin.GetComponent<HeyZapCheckinScript>().m_ShowLastScoreString = true;
		GameObject[] buttons = { checkin, Button<HeyZapLeaderboardScript>("LeaderboardButton"),
			Button<FacebookLoginScript>("FacebookButton"), Button<FreeBlingButtonScript>("FreeBlingButton") };

		GameObject upgrade = Pickup("UpgradePickup", 15f);
		upgrade.AddComponent<AudioSource>();
		upgrade.AddComponent<UpgradeCollectScript>().m_UpgradeGroupList = new[] { Group("Boost", 2), Group("Magnet", 1), Group("Credit", 1) };
		// The coin has no other script, so its MessageLog prints the magnet and credit messages it
		// is sent.
		Pickup("Coin", 170f).AddComponent<MessageLog>();
		// An upgrade that was never bought: its pickup shows nothing and is not collected.
		GameObject locked = Pickup("LockedPickup", 30f);
		locked.AddComponent<AudioSource>();
		locked.AddComponent<UpgradeCollectScript>().m_UpgradeGroupList = new[] { Group("Shield", 1) };

		// Starts at x 0 over RunOn1, half a unit above its top.
		GameObject playerObj = Make("Player", scene, 0f, 0.5f);
		playerObj.AddComponent<BoxCollider>();
		playerObj.AddComponent<Rigidbody>();
		PlayerScript player = playerObj.AddComponent<PlayerScript>();
		player.m_RideResList = new[] { Resource("Ride", "Char_Ride"), Resource("PimpDroid", "Char_PimpDroid") };
		player.m_BoardResList = new[] { Resource("Basic", "Board_Basic"), Resource("Tig", "Board_Tig") };
		player.m_SlideEffectPrefab = Effect("SlideEffect");
		player.m_MagnetEffectPrefab = Effect("MagnetEffect");
		player.m_BoostEffectPrefab = Effect("BoostEffect");
		player.m_CreditEffectPrefab = Effect("CreditEffect");
		player.m_SlideStartEffectPrefab = Effect("SlideStartEffect");
		// One bit per layer: with layer numbers a, b and c the mask is (1 << a) | (1 << b) | (1 <<
		// c), so all three kinds of block laid out above are in it.
		player.m_FloorMask = (1 << LayerMask.NameToLayer("RunOn")) | (1 << LayerMask.NameToLayer("SlideOn")) | (1 << LayerMask.NameToLayer("DeathVolume"));
		player.m_JumpSoundRef = Make("JumpSound", scene, 0f, 0f);
		player.m_JumpSoundRef.AddComponent<MessageLog>();

		// Host listeners that only print; they stay subscribed for the rest of the run.
		MessageManagerScript.SceneChangeEventList += name => System.Console.WriteLine("scene asked for: " + name);
		MessageManagerScript.RoundEndEventList += () => System.Console.WriteLine("round ends");
		MessageManagerScript.PimpDroidSpawnedEventList += () => System.Console.WriteLine("PimpDroid spawned");
		MessageManagerScript.PlayerDeathVolumeEventList += () => System.Console.WriteLine("player in a death volume");

		// Turning the scene on wakes every script in it, all getting Awake before any gets
		// OnEnable; the Step then gives Start, FixedUpdate and Update.
		scene.SetActive(true);
		Host.Step();
		System.Console.WriteLine("camera sort mode: " + camera.GetComponent<Camera>().transparencySortMode);
		// The bool cast is false once the object is destroyed, so this shows whether the tutorial
		// object is gone.
		System.Console.WriteLine("tutorial shown: " + (bool)tutorial + ", Ride_Tutorial = " + PlayerPrefs.GetInt("Ride_Tutorial"));
		// m_CurrentUpgradeGroupIndex picks one entry of m_UpgradeGroupList, so the name printed is
		// that of the group the pickup ended up holding.
		System.Console.WriteLine("pickup holds: " + upgrade.GetComponent<UpgradeCollectScript>().m_UpgradeGroupList[upgrade.GetComponent<UpgradeCollectScript>().m_CurrentUpgradeGroupIndex].m_UpgradeName);
		foreach (Transform child in section.transform)
			System.Console.WriteLine("rail child " + child.gameObject.name + " at " + child.position + ", parent " + child.parent.gameObject.name);
		PrintQuests(questTexts);

		MessageManagerScript.RoundStartEvent();
		// FindChild looks only at direct children by exact name and gives null when there is none,
		// so the player must have a child named Char_PimpDroid by now.
		tk2dAnimatedSprite sprite = playerObj.transform.FindChild("Char_PimpDroid").GetComponent<tk2dAnimatedSprite>();
		// inVolume keeps the fall check from firing again on each frame the player stays below -2.
		// saveAt starts at -100 so that saveAt, saveAt + 40 and saveAt + 55 all lie before frame 1
		// until a fall sets it.
		bool inVolume = false, roundOver = false;
		int saveAt = -100;
		// A second listener, added after the printing one, so the loop stops after the frame in
		// which the round ends.
		MessageManagerScript.RoundEndEventList += () => roundOver = true;
		// The index parity picks the argument: frames 150, 170, 206 and 246 send true, frames 165,
		// 200 and 240 send false.
		int[] jumps = { 150, 165, 170, 200, 206, 240, 246 };
		for (int frame = 1; frame <= 4000 && !roundOver; frame++)
		{
			int jump = System.Array.IndexOf(jumps, frame);
			if (jump >= 0) MessageManagerScript.JumpEvent(jump % 2 == 0);
			if (frame == 260) MessageManagerScript.AttackEvent();
			if (frame == 300)
			{
				// Sent straight to the player, as the level's brake zone would send it, at a
				// moment the printout marks as in the air.
				playerObj.SendMessage("OnBrakePlayer");
				System.Console.WriteLine("brake zone in the air: x speed " + player.rigidbody.velocity.x);
			}
			// While the rescue pushes the player forward, the move direction turns back for 0.3 s.
			if (frame == saveAt + 40 || frame == saveAt + 55)
			{
				System.Console.WriteLine("rescue: x speed " + player.rigidbody.velocity.x + ", turn " + (frame == saveAt + 40 ? "back" : "forward"));
				// A fall seen at frame 280 sets saveAt to 330: SavePlayerEvent at 330, the turn
				// back at 370 and forward again at 385, 15 frames later.
				MessageManagerScript.DirectionChangeEvent(frame == saveAt + 40 ? -Vector3.right : Vector3.right);
			}
			if (frame == 1250)
			{
				// A recenter, as the level would give it: the world moves back toward the origin.
				Vector3 shift = new Vector3(-200f, 0f, 0f);
				// Each direct child of the scene moves and carries its own children with it; the
				// player is told the same shift through the event.
				foreach (Transform child in scene.transform) child.position += shift;
				MessageManagerScript.RecenterPlayerEvent(shift);
				System.Console.WriteLine("recenter by " + shift + ", Distance " + stats.GetStat("Distance"));
			}
			// The blocks span y -2 to 0, so below -2 the player is under every block, that is, in
			// a gap.
			if (playerObj.transform.position.y < -2f && !inVolume)
			{
				inVolume = true;
				// Sent once per fall, as a death volume would. A fall seen at frame 1500 or later
				// sets no saveAt, so no SavePlayerEvent follows it.
				playerObj.SendMessage("OnDeathVolumeEnter");
				// The first fall is saved within the 2.5 s before the kill.
				if (frame < 1500) saveAt = frame + 50;
			}
			// Raised 50 frames after the fall was seen, before that frame's Step.
			if (frame == saveAt) MessageManagerScript.SavePlayerEvent();
			// Checked before this frame's Step; ItemCollectScript sets a collected pickup
			// inactive, hence the negation.
			if (frame == 250) System.Console.WriteLine("upgrade pickup collected: " + !upgrade.activeSelf + ", locked pickup collected: " + !locked.activeSelf);
			// Climbing back above the ground top clears inVolume, so a later fall is reported
			// again.
			if (playerObj.transform.position.y > 0f) inVolume = false;
			// Every input of the frame is given before its Step.
			Host.Step();
			// Read after the Step, 15 frames after the attack at frame 260.
			if (frame == 275) System.Console.WriteLine("attack dash: clip " + sprite.clipName + ", velocity " + player.rigidbody.velocity);
			// One row every 50 frames; the FindChild calls need the player to have children named
			// Board_Tig and BoostEffect, each with the component read.
			if (frame % 50 == 0)
				System.Console.WriteLine(string.Format("{0,5:0.0} s  x {1,6:0.0}  y {2,5:0.0}  clip {3,-11} Distance {4,6:0.0}  SlideDistance {5,6:0.0}  Score {6,6:0.0}  board shown {7}  boost emission {8:0.0}",
					frame * Time.fixedDeltaTime, playerObj.transform.position.x, playerObj.transform.position.y, sprite.clipName,
					stats.GetStat("Distance"), stats.GetStat("SlideDistance"), stats.GetStat("Score"),
					playerObj.transform.FindChild("Board_Tig").renderer.enabled, playerObj.transform.FindChild("BoostEffect").particleEmitter.maxEmission));
		}

		PrintQuests(questTexts);
		// 450 more frames with no input, so Invoke calls that fall due in that time run before the
		// quests are printed again.
		Host.Step(450);
		PrintQuests(questTexts);
		System.Console.WriteLine("Ride_MaxSlide = " + EncryptedPlayerPrefs.GetFloat("Ride_MaxSlide", 0f) + ", burst playing " + burst.isPlaying + ", loop playing " + loop.isPlaying + " at rate " + loop.emissionRate);
		System.Console.WriteLine("highlight shown: " + questTexts[1].GetComponent<StatQuestTextScript>().m_StaticEffectRef.activeSelf);
		// A second round start, to show the highlight's state before and after it.
		MessageManagerScript.RoundStartEvent();
		System.Console.WriteLine("after round start, highlight shown: " + questTexts[1].GetComponent<StatQuestTextScript>().m_StaticEffectRef.activeSelf);

		foreach (GameObject button in buttons)
		{
			System.Console.WriteLine("tap " + button.name);
			// Sent to every script on the button, whichever of them handles it; an inactive or
			// destroyed button gets nothing.
			button.SendMessage("OnActivate");
		}

		MessageManagerScript.RestartGameEvent();
		// Destroy takes effect at the end of a Step, so one Step must pass before the check below.
		Host.Step();
		// False once the player has been destroyed.
		System.Console.WriteLine("after restart, player present: " + (bool)playerObj);
	}
}

/// <summary>
/// Host side: stands in for the scene's sound objects and coin items, printing what they are told.
/// </summary>
class MessageLog : MonoBehaviour
{
	/// <summary>
	/// The methods are private and take no parameter: SendMessage in this host still finds them,
	/// and any value sent with the message is dropped.
	/// </summary>
	void Log(string message) { System.Console.WriteLine(gameObject.name + " got " + message); }
	void OnPlaySound() { Log("OnPlaySound"); }
	void OnStartMagnetTracking() { Log("OnStartMagnetTracking"); }
	void OnUpgradeCredit() { Log("OnUpgradeCredit"); }
	void OnDoubleCredit() { Log("OnDoubleCredit"); }
}
