/*
 * Checks the stat quests: stats set through MessageManagerScript, the manager's three slots read
 * from the PlayerPrefs keys Ride_StatQuest0_Index to Ride_StatQuest2_Index, the quests' progress
 * strings and completion, and the quest text and pref effect scripts that react to them. Quest
 * makes a quest with a target of 10, Crash as its reset stat and the stat name as its prefix, so
 * shown strings read like "A 10, 2 to go". Manager writes the slot indices before the manager
 * object is created and enabled, and the slots then decide which quests follow the stats.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class QuestTests : SceneTest
{
	static StatQuestManagerScript.StatQuestInfo Quest(string stat, bool oneShot = false, bool subtractLast = true, bool oneRound = false)
	{
		StatQuestManagerScript.StatQuestInfo quest = new StatQuestManagerScript.StatQuestInfo();
		quest.m_StatName = stat;
		quest.m_ResetStatName = "Crash";
		quest.m_DisplayPrefix = stat;
		quest.m_DisplaySuffix = string.Empty;
		quest.m_DesiredValue = 10f;
		quest.m_OneShot = oneShot;
		quest.m_SubtractLast = subtractLast;
		quest.m_OneRound = oneRound;
		return quest;
	}

	/// <summary>
	/// The slots hold the first three quests of the list.
	/// </summary>
	static readonly int[] firstThree = { 0, 1, 2 };

	/// <summary>The quest manager, with the saved slots holding the quests at these indices.</summary>
	static StatQuestManagerScript Manager(int[] slots, params StatQuestManagerScript.StatQuestInfo[] quests)
	{
		for (int i = 0; i < slots.Length; i++) PlayerPrefs.SetInt("Ride_StatQuest" + i + "_Index", slots[i]);
		GameObject obj = Make("StatQuestManager");
		// Inactive while its tag and quest list are set, so the manager starts up with both
		// already in place.
		obj.SetActive(false);
		obj.tag = "StatQuestManager";
		obj.AddComponent<StatQuestManagerScript>().m_StatQuestList = quests;
		obj.SetActive(true);
		return obj.GetComponent<StatQuestManagerScript>();
	}

	[Fact]
	public void Stats_AreKept_AndPassedOnAsTheirNewTotal()
	{
		// Set gives 5 and Inc adds 3, for 8; each change is sent on as the new total, so the
		// events are "Score 5" and then "Score 8". A stat that was never set, such as Distance,
		// reads 0.
		MessageManagerScript.SetStatEvent("Score", 5f);
		MessageManagerScript.IncStatEvent("Score", 3f);
		Assert.Equal(8f, stats.GetStat("Score"));
		Assert.Equal(0f, stats.GetStat("Distance"));
		Assert.Equal(new[] { "Score 5", "Score 8" }, events);
	}

	/// <summary>
	/// Rows: the quest's flags, the values sent to stat A in order ("Crash" sends a Crash stat of
	/// 1), the text expected and whether the quest is complete. For example, 5 then 8 leaves 2 to
	/// go, 10 less 8; a Crash between them leaves 7 to go when SubtractLast is set but 2 when it is
	/// not; a one-shot quest shows its best, 5 or 8.
	/// </summary>
	[Theory]
	[InlineData(false, true, false, "5 8", "A 10, 2 to go", false)]
	[InlineData(false, true, true, "5 8", "A 10.0, 2.0 to go", false)]
	[InlineData(false, true, false, "5 Crash 8", "A 10, 7 to go", false)]
	[InlineData(false, false, false, "5 Crash 8", "A 10, 2 to go", false)]
	[InlineData(false, false, false, "5 3", "A 10, 2 to go", false)]
	[InlineData(true, true, false, "5 8", "A 10, Best is 5", false)]
	[InlineData(true, false, false, "5 8", "A 10, Best is 8", false)]
	[InlineData(false, true, false, "5 50 3 Crash", "A 10, 0 to go", true)]
	public void Quest_FollowsItsStat(bool oneShot, bool subtractLast, bool displayFloat, string values, string shown, bool complete)
	{
		StatQuestManagerScript.StatQuestInfo quest = Quest("A", oneShot, subtractLast);
		quest.m_DisplayFloat = displayFloat;
		// A quest on the same stat that no slot holds must keep a value of 0.
		StatQuestManagerScript.StatQuestInfo idle = Quest("A");
		StatQuestManagerScript manager = Manager(firstThree, quest, Quest("B"), Quest("C"), idle);
		foreach (string value in values.Split(' '))
			MessageManagerScript.SetStatEvent(value == "Crash" ? "Crash" : "A", value == "Crash" ? 1f : float.Parse(value));
		Assert.Equal(shown, manager.GetQuestString(0));
		Assert.Equal(complete, manager.GetQuestComplete(0));
		Assert.Equal(0f, idle.m_Value);
	}

	[Fact]
	public void OneRoundQuest_CountsFromZeroEachRound_AndSavesItsBest()
	{
		// A one-round quest ignores the 6 set before the round starts, counts only the 2 from
		// inside the round, and keeps 6 as its best, both on screen and saved.
		StatQuestManagerScript manager = Manager(firstThree, Quest("A", true, false, true), Quest("B"), Quest("C"));
		MessageManagerScript.SetStatEvent("A", 6f);
		MessageManagerScript.RoundStartEvent();
		MessageManagerScript.SetStatEvent("A", 2f);
		MessageManagerScript.RoundEndEvent();
		Assert.Equal("A 10, Best is 6", manager.GetQuestString(0));
		Assert.Equal(6f, EncryptedPlayerPrefs.GetFloat("Ride_StatQuest0_Val", 0f));
	}

	[Fact]
	public void SavedSlots_AreRestored()
	{
		EncryptedPlayerPrefs.SetFloat("Ride_StatQuest0_Val", 4f);
		// Slots 3, 0 and 1 bring back D, A and B in that order, and the value of 4 saved for slot
		// 0 gives D 6 to go.
		StatQuestManagerScript manager = Manager(new[] { 3, 0, 1 }, Quest("A"), Quest("B"), Quest("C"), Quest("D"));
		Assert.Equal(new[] { "D 10, 6 to go", "A 10, 10 to go", "B 10, 10 to go" }, Enumerable.Range(0, 3).Select(manager.GetQuestString));
	}

	[Fact]
	public void AMissingSlot_PicksAllThreeAnew()
	{
		// Only two slot indices are saved, so the third is missing and all three slots are chosen
		// again: three different indices from 0 to 3, each quest starting at 10 to go.
		StatQuestManagerScript manager = Manager(new[] { 3, 2 }, Quest("A"), Quest("B"), Quest("C"), Quest("D"));
		int[] saved = Enumerable.Range(0, 3).Select(i => PlayerPrefs.GetInt("Ride_StatQuest" + i + "_Index", -1)).ToArray();
		Assert.Equal(3, saved.Distinct().Count(i => i >= 0 && i < 4));
		Assert.Equal(Enumerable.Range(0, 3).Select(i => manager.m_StatQuestList[saved[i]].m_StatName + " 10, 10 to go"), Enumerable.Range(0, 3).Select(manager.GetQuestString));
	}

	static StatQuestTextScript Text(int slot, string sceneEndName)
	{
		// Builds a quest text for one slot, with particle effects and a probed sound object,
		// inactive until all fields are set.
		GameObject obj = Make("QuestText" + slot);
		obj.SetActive(false);
		obj.AddComponent<tk2dTextMesh>();
		StatQuestTextScript text = obj.AddComponent<StatQuestTextScript>();
		text.m_QuestIndex = slot;
		text.m_SceneEndName = sceneEndName;
		text.m_UpdateSummary = true;
		text.m_StaticEffectRef = Make("Highlight", 0f, 0f, obj);
		text.m_StaticEffectRef.AddComponent<ParticleSystem>();
		text.m_CompleteEffectRef = Make("CompleteEffect", 0f, 0f, obj);
		text.m_CompleteEffectRef.AddComponent<ParticleSystem>();
		text.m_CompleteSoundRef = Make("CompleteSound", 0f, 0f, obj);
		text.m_CompleteSoundRef.AddComponent<Probe>();
		obj.SetActive(true);
		return text;
	}

	[Fact]
	public void CompletedQuest_IsReplaced_AndCelebratedAfterItsDelay()
	{
		StatQuestManagerScript manager = Manager(firstThree, Quest("A"), Quest("B"), Quest("C"), Quest("D"));
		StatQuestTextScript text = Text(0, string.Empty);
		// Ride_MaxSlide starts at 3, so the completion can be seen raising it to 4.
		EncryptedPlayerPrefs.SetFloat("Ride_MaxSlide", 3f);
		Host.Step();
		Assert.Equal("A 10, 10 to go", text.GetComponent<tk2dTextMesh>().text);
		MessageManagerScript.SetStatEvent("A", 12f);
		MessageManagerScript.RoundEndEvent();
		// Reaching 12 at the round's end shows 0 to go at once, before the quest is replaced.
		Assert.Equal("A 10, 0 to go", text.GetComponent<tk2dTextMesh>().text);
		// The effect must not start by 2.4 s and must be playing by 2.6 s.
		Seconds(2.4f);
		Assert.False(text.m_CompleteEffectRef.particleSystem.isPlaying);
		Seconds(0.2f);
		Assert.True(text.m_CompleteEffectRef.particleSystem.isPlaying);
		Assert.True(text.m_StaticEffectRef.activeSelf);
		Assert.Equal(new[] { "OnPlaySound" }, text.m_CompleteSoundRef.GetComponent<Probe>().got);
		Assert.Equal(4f, EncryptedPlayerPrefs.GetFloat("Ride_MaxSlide", 0f));
		Assert.False(manager.GetQuestComplete(0));
		Assert.Equal(manager.GetQuestString(0), text.GetComponent<tk2dTextMesh>().text);
		// The replacement's name is not fixed by the test, so its first letter is skipped and only
		// the rest of a fresh quest's text is checked.
		Assert.Equal(" 10, 10 to go", text.GetComponent<tk2dTextMesh>().text.Substring(1));
	}

	/// <summary>
	/// Rows: the text's scene-end name, whether a round end or a change to Scene_End is sent, and
	/// whether the highlight is on after 5 s. A round end alone highlights only when no scene-end
	/// name is set; with one, the highlight waits for the change to that scene.
	/// </summary>
	[Theory]
	[InlineData("", true, false, true)]
	[InlineData("Scene_End", true, false, false)]
	[InlineData("Scene_End", false, true, true)]
	public void OpenQuest_IsHighlightedAfterItsDelay_UntilTheNextRound(string sceneEndName, bool roundEnd, bool sceneChange, bool highlighted)
	{
		Manager(firstThree, Quest("A"), Quest("B"), Quest("C"));
		StatQuestTextScript text = Text(1, sceneEndName);
		Host.Step();
		if (roundEnd) MessageManagerScript.RoundEndEvent();
		if (sceneChange) MessageManagerScript.SceneChangeInstantEvent("Scene_End");
		// The highlight must still be off at 4.9 s and decided by 5.1 s; a new round turns it off.
		Seconds(4.9f);
		Assert.False(text.m_StaticEffectRef.activeSelf);
		Seconds(0.2f);
		Assert.Equal(highlighted, text.m_StaticEffectRef.activeSelf);
		MessageManagerScript.RoundStartEvent();
		Assert.False(text.m_StaticEffectRef.activeSelf);
	}

	/// <summary>
	/// Rows: the value sent for Ride_MaxSlide, whether the burst and the loop play, and the loop's
	/// rate. 50 gives 5, a tenth; 5 gives 1 and 300 gives 10, so the rate expected stays from 1 to
	/// 10, and a value of 1 stops the loop with a rate of 0.
	/// </summary>
	[Theory]
	[InlineData(1f, false, false, 0f)]
	[InlineData(5f, true, true, 1f)]
	[InlineData(50f, true, true, 5f)]
	[InlineData(300f, true, true, 10f)]
	public void PrefEffect_PlaysAboveOne_AtATenthOfTheValue(float value, bool burst, bool loop, float rate)
	{
		GameObject obj = Make("Effect");
		PlayerPrefEffectScript effect = obj.AddComponent<PlayerPrefEffectScript>();
		effect.m_PrefName = "Ride_MaxSlide";
		effect.m_EffectRef = Make("Burst", 0f, 0f, obj);
		effect.m_EffectRef.AddComponent<ParticleSystem>();
		effect.m_LoopingEffectRef = Make("Loop", 0f, 0f, obj);
		// The loop is started beforehand so that the value 1 row shows it being stopped.
		effect.m_LoopingEffectRef.AddComponent<ParticleSystem>().Play();
		// A change to another pref name must leave the burst alone.
		MessageManagerScript.PlayerPrefFloatChangedEvent("Ride_Other", value);
		Assert.False(effect.m_EffectRef.particleSystem.isPlaying);
		MessageManagerScript.PlayerPrefFloatChangedEvent("Ride_MaxSlide", value);
		Assert.Equal(burst, effect.m_EffectRef.particleSystem.isPlaying);
		Assert.Equal(loop, effect.m_LoopingEffectRef.particleSystem.isPlaying);
		Assert.Equal(rate, effect.m_LoopingEffectRef.particleSystem.emissionRate);
	}
}
