/*
 * Drives single scene objects and checks what they leave behind: printed Heyzap posts, a private
 * flag, a saved tutorial count, a camera's sort mode and re-parented collision objects. Printed
 * points Console.Out at a StringWriter for the span of one SendMessage("OnActivate") and then puts
 * the old writer back, so only that message's printing is returned. The HeyzapLib stub writes with
 * Console.WriteLine, which is what makes posts and leaderboard calls readable as text here.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ButtonTests : SceneTest
{
	static string Printed(GameObject button)
	{
		TextWriter console = System.Console.Out;
		StringWriter printed = new StringWriter();
		System.Console.SetOut(printed);
		button.SendMessage("OnActivate");
		System.Console.SetOut(console);
		return printed.ToString();
	}

	/// <summary>
	/// With the last score asked for, 1234.6 and 87.6 are expected to be posted rounded, as 1235
	/// points and 88 meters; without it, only the plain check-in wording.
	/// </summary>
	[Theory]
	[InlineData(true, "scored 1235 points in 88 meters")]
	[InlineData(false, "checked into")]
	public void Checkin_PostsTheLastScoreWhenAsked(bool showLastScore, string posted)
	{
		// The stats are set before the button exists, so the text must come from the values
		// current when OnActivate arrives.
		MessageManagerScript.SetStatEvent("Score", 1234.6f);
		MessageManagerScript.SetStatEvent("Distance", 87.6f);
		GameObject button = Make("Checkin");
		button.AddComponent<HeyZapCheckinScript>().m_ShowLastScoreString = showLastScore;
		Assert.Contains(posted, Printed(button));
	}

	[Fact]
	public void Leaderboards_AreShown()
	{
		GameObject button = Make("Leaderboards");
		button.AddComponent<HeyZapLeaderboardScript>();
		Assert.Contains("leaderboards shown", Printed(button));
	}

	[Fact]
	public void FacebookLogin_IsInitialisedOnItsFirstTap()
	{
		GameObject button = Make("Facebook");
		FacebookLoginScript login = button.AddComponent<FacebookLoginScript>();
		button.AddComponent<FreeBlingButtonScript>();
		button.SendMessage("OnActivate");
		// m_Init is private, so it is read by reflection; GetField needs the exact name, and after
		// a rename it gives null and the test throws rather than failing its assertion.
		Assert.True((bool)typeof(FacebookLoginScript).GetField("m_Init", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(login));
	}

	/// <summary>
	/// Rows give the count already saved, whether the intro should still exist after one step, and
	/// the count saved afterwards: 0 becomes 1 and 4 becomes 5, while at 5 the intro is gone and
	/// the count stays at 5.
	/// </summary>
	[Theory]
	[InlineData(0, true, 1)]
	[InlineData(4, true, 5)]
	[InlineData(5, false, 5)]
	public void TutorialIntro_ShowsOnTheFirstFiveEnables(int seen, bool shown, int saved)
	{
		PlayerPrefs.SetInt("Ride_Tutorial", seen);
		GameObject intro = Make("Tutorial");
		intro.AddComponent<TutorialIntroScript>();
		Host.Step();
		// The cast to bool is the existence test on the object, so a false value here means the
		// intro removed itself.
		Assert.Equal(shown, (bool)intro);
		Assert.Equal(saved, PlayerPrefs.GetInt("Ride_Tutorial"));
	}

	[Fact]
	public void Camera_SortsOrthographic()
	{
		GameObject obj = Make("Camera");
		obj.AddComponent<Camera>();
		obj.AddComponent<Camera2DSortScript>();
		Host.Step();
		// One step is enough for the sort script to have set the mode on the camera beside it.
		Assert.Equal(TransparencySortMode.Orthographic, obj.GetComponent<Camera>().transparencySortMode);
	}

	[Fact]
	public void LevelSection_TakesEachRailsCollision_KeepingItsPosition()
	{
		GameObject section = Make("Section");
		section.AddComponent<LevelSectionCollapseRailsScript>().m_RailPrefab = Make("Rail");
		GameObject rail = Make("Rail", 5f, 1f, section);
		GameObject collision = Make("Collision", 6f, 2f, rail);
		GameObject other = Make("Collision", 8f, 2f, Make("Post", 8f, 1f, section));
		Host.Step();
		Assert.Equal(section.transform, collision.transform.parent);
		// World coordinates 6 and 2 must be kept after the parent changes, so the move has to keep
		// the world position, not the local one.
		Assert.Equal(6f, collision.transform.position.x);
		Assert.Equal(2f, collision.transform.position.y);
		Assert.NotEqual(section.transform, other.transform.parent);
	}
}
