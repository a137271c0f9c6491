/*
 * Builds small scenes of ground blocks, pickups and volumes around a player and runs them with
 * Host.Step, each step one Time.fixedDeltaTime of 0.02 s, so a frame count times 0.02 gives
 * seconds. The helpers from SceneTest make the scene and read the player's sprites and current
 * clip, and events collects the messages sent during the run as text such as "SlideCount 1" or
 * "round end", while stats holds the current stat values. Each test sets the scene up, steps for a
 * fixed time, and then checks speed, position, clip, stats or the recorded events.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
	/// <summary>
	/// Saved names pick the matching rider and board sprites, and the PimpDroid rider is expected
	/// to send one PimpDroid event; empty names fall back to Char_Ride and Board_Basic with no such
	/// event.
	/// </summary>
	[Theory]
	[InlineData("CharPimpDroid", "BoardTig", "Char_PimpDroid", "Board_Tig", 1)]
	[InlineData("", "", "Char_Ride", "Board_Basic", 0)]
	public void Setup_TakesTheSavedSprites_ElseTheFirst(string character, string board, string riderSprite, string boardSprite, int pimpDroids)
	{
		Block("RunOn", -5f, 100f);
		PlayerScript player = Player(character, board);
		Host.Step();
		Assert.Equal(riderSprite, Sprite(player, "Char_").gameObject.name);
		Assert.Equal(boardSprite, Sprite(player, "Board_").gameObject.name);
		Assert.Equal(pimpDroids, events.Count(e => e == "PimpDroid"));
	}

	/// <summary>
	/// The same slide velocity of 14 gives 14 for the Ride rider but 10 for PimpDroid; the last
	/// argument of Assert.Equal compares to three decimal places.
	/// </summary>
	[Theory]
	[InlineData("CharRide", 14f)]
	[InlineData("CharPimpDroid", 10f)]
	public void RideCharacter_RunsAtSlideSpeed(string character, float speed)
	{
		Block("RunOn", -5f, 100f);
		PlayerScript player = Player(character);
		player.m_SlideVelocity = 14f;
		// A boost rate of zero keeps the speed from rising during the second being measured.
		player.m_DifficultyBoostRate = 0f;
		Seconds(1f);
		Assert.Equal(speed, player.rigidbody.velocity.x, 3);
	}

	/// <summary>
	/// The track runs for 20 units, has a sliding stretch from 20 to 40, and then runs again, so
	/// one slide is expected.
	/// </summary>
	[Fact]
	public void RunAndSlide_ReportDistances_AndScoreTheSlideOnPlainGround()
	{
		Block("RunOn", -5f, 20f);
		Block("SlideOn", 20f, 40f);
		Block("RunOn", 40f, 200f);
		PlayerScript player = Player();
		Seconds(1f);
		float startSpeed = player.rigidbody.velocity.x;
		Seconds(4f);
		Assert.True(player.rigidbody.velocity.x > startSpeed);
		// The Distance stat must trail the player's x by no more than half a unit.
		Assert.InRange(player.transform.position.x - stats.GetStat("Distance"), 0f, 0.5f);
		Assert.Contains("SlideCount 1", events);
		// Substring(14) cuts off "SlideDistance " (13 letters and a space) and leaves the number;
		// the largest value reported is the whole slide.
		float slid = events.Where(e => e.StartsWith("SlideDistance ")).Max(e => float.Parse(e.Substring(14)));
		Assert.True(slid > 0f);
		Assert.Equal(slid, stats.GetStat("Score"), 2);
		// The slide's distance is expected to have gone into Score and the SlideDistance stat to
		// be back at 0.
		Assert.Equal(0f, stats.GetStat("SlideDistance"));
	}

	/// <summary>
	/// Rows: a board, a boost level (0 for none), the score expected from each of five flips, and
	/// the total time the flip clip shows. Leop needs 2.5 s for the five flips, W with level 4
	/// needs half of that, and with no board nothing scores.
	/// </summary>
	[Theory]
	[InlineData("BoardLeop", 0, new[] { 50f, 100f, 250f, 1000f, 1250f }, 2.5f)]
	[InlineData("BoardW", 4, new[] { 50f, 100f, 250f, 1000f, 1250f }, 1.25f)]
	[InlineData("", 0, new float[0], 0f)]
	public void FlipsWhileBoosted_ScoreInSteps(string board, int boostLevel, float[] scores, float flipSeconds)
	{
		Block("RunOn", -5f, 1000f);
		if (boostLevel > 0) Pickup("Boost", boostLevel, 3f);
		PlayerScript player = Player("", board);
		player.m_InitialJumpVelocity = 40f;
		// Half a second lets the player land and start running before the jump is held.
		Seconds(0.5f);
		MessageManagerScript.JumpEvent(true);
		Seconds(0.3f);
		int flipFrames = 0;
		// Each of five rounds lets go of the jump for 0.1 s, presses it again, and counts over 40
		// steps (0.8 s) the frames whose clip starts with BoardFlip; 2.5 s is 125 of the 200
		// frames counted.
		for (int i = 0; i < 5; i++)
		{
			MessageManagerScript.JumpEvent(false);
			Seconds(0.1f);
			MessageManagerScript.JumpEvent(true);
			for (int frame = 0; frame < 40; frame++, Host.Step()) if (Clip(player).StartsWith("BoardFlip")) flipFrames++;
		}
		Assert.True(player.transform.position.y > 5f);
		Assert.InRange(flipFrames * Time.fixedDeltaTime, flipSeconds - 0.1f, flipSeconds + 0.1f);
		// Substring(10) skips "FlipCount " (9 letters and a space), and "FlipCount 0" is left out,
		// so only the flips that scored are compared, in order.
		Assert.Equal(scores, events.Where(e => e.StartsWith("FlipCount ") && e != "FlipCount 0").Select(e => float.Parse(e.Substring(10))));
		// The flip scores are expected to add up in SlideDistance: 50 + 100 + 250 + 1000 + 1250 =
		// 2650.
		Assert.Equal(scores.Sum(), stats.GetStat("SlideDistance"), 2);
		// The jump sound is expected twice plus once for each flip that scored, so 7 times with a
		// board and 2 times without one.
		Assert.Equal(2 + scores.Length, player.m_JumpSoundRef.GetComponent<Probe>().got.Count);
	}

	/// <summary>
	/// On a sliding floor with a level 2 boost the speed settles at 12.5, or 13.75 with the HH
	/// board, which is 1.1 times as fast.
	/// </summary>
	[Theory]
	[InlineData("", 12.5f)]
	[InlineData("BoardHH", 13.75f)]
	public void BoostedSlide_TakesTheBoardsSpeed(string board, float speed)
	{
		Block("SlideOn", -5f, 1000f);
		Pickup("Boost", 2, 3f);
		PlayerScript player = Player("", board);
		player.m_DifficultyBoostRate = 0f;
		Seconds(2f);
		Assert.Equal(speed, player.rigidbody.velocity.x, 3);
	}

	/// <summary>
	/// On a run floor an attack is expected to switch gravity off and set x speed to exactly 12.5
	/// within one step; on a slide floor neither happens. Gravity must be back on half a second
	/// later either way.
	/// </summary>
	[Theory]
	[InlineData("RunOn", true)]
	[InlineData("SlideOn", false)]
	public void Attack_DashesWithoutGravity_ButNotWhileSliding(string floor, bool dashes)
	{
		Block(floor, -5f, 1000f);
		PlayerScript player = Player();
		Seconds(0.5f);
		MessageManagerScript.AttackEvent();
		Host.Step();
		Assert.Equal(dashes, !player.rigidbody.useGravity);
		Assert.Equal(dashes, player.rigidbody.velocity.x == 12.5f);
		Seconds(0.5f);
		Assert.True(player.rigidbody.useGravity);
	}

	/// <summary>
	/// Only a swipe against the move, (-1, 0), should turn the player back; an upward one, (0, 1),
	/// leaves it moving forward.
	/// </summary>
	[Theory]
	[InlineData(-1f, 0f, true)]
	[InlineData(0f, 1f, false)]
	public void DirectionChange_OnlyAReversalTurnsTheMove(float x, float y, bool reversed)
	{
		PlayerScript player = Player("", "", 100f);
		Host.Step();
		MessageManagerScript.DirectionChangeEvent(new Vector3(x, y, 0f));
		Seconds(0.5f);
		Assert.Equal(reversed, player.rigidbody.velocity.x < 0f);
		Assert.Equal(!reversed, player.rigidbody.velocity.x > 0f);
	}

	/// <summary>
	/// Rows: where a 15-unit gap starts, the board, a boost level, whether SavePlayerEvent is sent,
	/// and whether the round should end. A gap at 50 and a level 4 boost on the BoardEye board both
	/// avoid death, as does the save; a gap at 200 with no help ends the round.
	/// </summary>
	[Theory]
	[InlineData(50f, "", 0, false, false)]
	[InlineData(200f, "", 0, false, true)]
	[InlineData(200f, "", 0, true, false)]
	[InlineData(200f, "BoardEye", 4, false, false)]
	[InlineData(200f, "BoardEye", 0, false, true)]
	public void DeathVolume_RescuesOrEndsTheRound(float gapX, string board, int boostLevel, bool savePlayer, bool dies)
	{
		Block("RunOn", -5f, gapX);
		Block("RunOn", gapX + 15f, 2000f);
		GameObject volume = Block("DeathVolume", gapX, gapX + 15f, -4f);
		volume.tag = "DeathVolume";
		volume.GetComponent<BoxCollider>().isTrigger = true;
		if (boostLevel > 0) Pickup("Boost", boostLevel, 3f);
		PlayerScript player = Player("", board);
		while (player.transform.position.y > -2f) Host.Step();
		events.Clear();
		// RequireReceiver makes the call complain if no script on the player handles
		// OnDeathVolumeEnter.
		player.SendMessage("OnDeathVolumeEnter", SendMessageOptions.RequireReceiver);
		Seconds(1f);
		if (savePlayer) MessageManagerScript.SavePlayerEvent();
		Seconds(1.4f);
		// No round end may come within 2.4 s of the volume message; by 6 s the round end and then
		// the Scene_End change are expected, in that order, or neither.
		Assert.DoesNotContain("round end", events);
		Seconds(3.6f);
		Assert.Equal(dies ? new[] { "round end", "scene Scene_End" } : new string[0], events.Where(e => e == "round end" || e.StartsWith("scene")));
		Assert.Equal(dies || savePlayer, events.Contains("Distance 0"));
		// A player who lives must have been put past the far edge of the gap, standing at a height
		// of about 0.5.
		Assert.Equal(!dies, player.transform.position.x > gapX + 15f && Mathf.Abs(player.transform.position.y - 0.5f) < 0.1f);
	}

	/// <summary>
	/// Rows: a board, a pickup level, and how long the boost lasts. Level 2 gives 10 s, level 2 on
	/// BoardTig gives 15 s, and level 0 is never picked up.
	/// </summary>
	[Theory]
	[InlineData("", 2, 10f)]
	[InlineData("BoardTig", 2, 15f)]
	[InlineData("", 0, 0f)]
	public void UpgradePickup_GivesItsBoostForLevelTimesFiveSeconds(string board, int level, float seconds)
	{
		Block("RunOn", -5f, 2000f);
		GameObject pickup = Pickup("Boost", level, 5f);
		PlayerScript player = Player("", board);
		// Steps at most 100 frames (2 s) until the pickup deactivates, which marks it as taken.
		for (int frame = 0; frame < 100 && pickup.activeSelf; frame++) Host.Step();
		Assert.Equal(level > 0, !pickup.activeSelf);
		// From 1.3 s to 0.3 s before the boost should end, the board sprite must not start its
		// clip again, and the board, its clip and the emitter must all still be on.
		Seconds(seconds - 1.3f);
		int boardPlays = Sprite(player, "Board_").plays;
		Seconds(1f);
		Assert.Equal(boardPlays, Sprite(player, "Board_").plays);
		Assert.Equal(level > 0, BoardShown(player));
		Assert.Equal(level > 0, Clip(player).StartsWith("Board"));
		Assert.Equal(level > 0, player.transform.FindChild("BoostEffect").particleEmitter.maxEmission > 0f);
		// 0.3 s past the end, the board must be hidden and the clip back to Run.
		Seconds(0.6f);
		Assert.False(BoardShown(player));
		Assert.Equal("Run", Clip(player));
	}

	/// <summary>
	/// With a magnet, credit or boost upgrade running, a coin the player touches should get exactly
	/// one matching message, and the boost case only does so with the PimpDroid rider.
	/// </summary>
	[Theory]
	[InlineData("", "Magnet", "OnStartMagnetTracking")]
	[InlineData("", "Credit", "OnUpgradeCredit")]
	[InlineData("CharPimpDroid", "Boost", "OnDoubleCredit")]
	public void ItemTouched_IsToldOfTheRunningUpgrade(string character, string group, string message)
	{
		Block("RunOn", -5f, 2000f);
		Pickup(group, 1, 5f);
		GameObject coin = Make("Coin", 15f, 1f);
		// The coin is built while inactive and activated only after its tag, trigger and script
		// fields are set, so code it runs on enabling already finds them in place.
		coin.SetActive(false);
		coin.tag = "Pickup";
		coin.AddComponent<BoxCollider>().isTrigger = true;
		coin.AddComponent<ItemCollectScript>().m_VisualRef = Make("CoinModel", 0f, 0f, prefabs).transform;
		Probe probe = coin.AddComponent<Probe>();
		coin.SetActive(true);
		Player(character);
		Seconds(2f);
		Assert.Equal(new[] { message }, probe.got);
	}

	[Fact]
	public void Recenter_ShiftsTheStoredPositions()
	{
		Block("RunOn", -5f, 2000f);
		PlayerScript player = Player();
		Seconds(1f);
		float distance = stats.GetStat("Distance");
		player.transform.position += new Vector3(100f, 0f, 0f);
		// The player is moved 100 units and the recenter event gives the same shift, so the stored
		// positions should move with it and Distance must grow by less than 1 instead of jumping
		// by 100.
		MessageManagerScript.RecenterPlayerEvent(new Vector3(100f, 0f, 0f));
		Host.Step();
		Assert.InRange(stats.GetStat("Distance") - distance, 0f, 1f);
	}

	[Fact]
	public void Restart_DestroysThePlayer()
	{
		PlayerScript player = Player();
		Host.Step();
		MessageManagerScript.RestartGameEvent();
		Host.Step();
		// The cast to bool tests whether the object still exists, so false means the restart
		// destroyed the player.
		Assert.False(player);
	}

	[Fact]
	public void Brake_SetsTheRunSpeed()
	{
		PlayerScript player = Player("", "", 100f);
		player.rigidbody.velocity = new Vector3(30f, 0f, 0f);
		Host.Step();
		player.SendMessage("OnBrakePlayer", SendMessageOptions.RequireReceiver);
		// The brake is checked right after the message with no step in between, so it must set the
		// x speed from 30 to 10 at once.
		Assert.Equal(10f, player.rigidbody.velocity.x);
	}

	[Fact]
	public void Wall_PushesThePlayerOff_WithNoAirForceForASecond()
	{
		// This block is a wall standing from x 5 to 6; the player stops just short of it at about
		// x 4.49.
		Block("RunOn", 5f, 6f, 10f, 20f);
		PlayerScript player = Player("", "", 3f);
		while (player.transform.position.x < 4.49f) Host.Step();
		Host.Step(2);
		// Two steps after the wall is reached, the x speed must stay below zero for all of the
		// next 40 steps (0.8 s).
		for (int frame = 0; frame < 40; frame++, Host.Step()) Assert.True(player.rigidbody.velocity.x < 0f);
	}

	/// <summary>
	/// Rows: a floor block, or none for empty air, tilted by the given degrees, and the clip
	/// expected 0.3 s after the start. A slide floor tilted to 20 or -20 degrees gives SlideUp or
	/// SlideDown.
	/// </summary>
	[Theory]
	[InlineData("RunOn", 0f, "Run")]
	[InlineData("SlideOn", 0f, "Slide")]
	[InlineData("SlideOn", 20f, "SlideUp")]
	[InlineData("SlideOn", -20f, "SlideDown")]
	[InlineData(null, 0f, "Jump")]
	public void Animation_FollowsTheGround(string floor, float degrees, string clip)
	{
		if (floor != null)
		{
			float angle = degrees * (float)System.Math.PI / 180f;
			// The floor is tilted by setting its right axis to (cos, sin, 0) of the angle in
			// radians.
			Block(floor, -5f, 2000f).transform.right = new Vector3((float)System.Math.Cos(angle), (float)System.Math.Sin(angle), 0f);
		}
		PlayerScript player = Player();
		Seconds(0.3f);
		Assert.Equal(clip, Clip(player));
		Assert.False(BoardShown(player));
	}
}
