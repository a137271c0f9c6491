/*
 * Keeps three active stat quests, in slots 0 to 2, each drawn from the inspector-filled
 * m_StatQuestList, and tracks their progress. Awake restores which list entry fills each slot and
 * its saved value from player prefs, or rolls three fresh quests if any slot was never saved. Stat
 * change events then advance or reset the assigned quests, round start clears one-round progress,
 * and round end writes everything back. Other code reads progress through GetQuestString and
 * GetQuestComplete and replaces a quest with SetNewQuest.
 */
using UnityEngine;

public class StatQuestManagerScript : MonoBehaviour
{
	public StatQuestInfo[] m_StatQuestList;

	// Private member functions

	void Awake()
	{
		int questIndexOf0 = PlayerPrefs.GetInt("Ride_StatQuest0_Index", -1);
		int questIndexOf1 = PlayerPrefs.GetInt("Ride_StatQuest1_Index", -1);
		int questIndexOf2 = PlayerPrefs.GetInt("Ride_StatQuest2_Index", -1);

		// An unsaved slot reads as -1, and then all three slots are re-rolled, not just the
		// missing one; each SetNewQuest call also saves at once.
		if (questIndexOf0 == -1 || questIndexOf1 == -1 || questIndexOf2 == -1)
		{
			// Initial quest setup.

			SetNewQuest(0);
			SetNewQuest(1);
			SetNewQuest(2);
		}
		else
		{
			// Apply any saved values.

			m_StatQuestList[questIndexOf0].m_QuestIndex = 0;
			// The saved number is the best value for one-round quests and the running value for
			// others, so it seeds both fields here.
			m_StatQuestList[questIndexOf0].m_Value = EncryptedPlayerPrefs.GetFloat("Ride_StatQuest0_Val", 0.0f);
			m_StatQuestList[questIndexOf0].m_BestValue = m_StatQuestList[questIndexOf0].m_Value;

			m_StatQuestList[questIndexOf1].m_QuestIndex = 1;
			m_StatQuestList[questIndexOf1].m_Value = EncryptedPlayerPrefs.GetFloat("Ride_StatQuest1_Val", 0.0f);
			m_StatQuestList[questIndexOf1].m_BestValue = m_StatQuestList[questIndexOf1].m_Value;

			m_StatQuestList[questIndexOf2].m_QuestIndex = 2;
			m_StatQuestList[questIndexOf2].m_Value = EncryptedPlayerPrefs.GetFloat("Ride_StatQuest2_Val", 0.0f);
			m_StatQuestList[questIndexOf2].m_BestValue = m_StatQuestList[questIndexOf2].m_Value;
		}

		// Register for events.

		MessageManagerScript.RoundStartEventList += OnRoundStart;
		MessageManagerScript.RoundEndEventList += OnRoundEnd;
		MessageManagerScript.StatChangedEventList += OnStatChanged;
	}

	void Start()
	{
	}
	
	void OnDestroy()
	{
		// Unregister for events.

		MessageManagerScript.RoundStartEventList -= OnRoundStart;
		MessageManagerScript.RoundEndEventList -= OnRoundEnd;
		MessageManagerScript.StatChangedEventList -= OnStatChanged;
	}

	private void OnRoundStart()
	{
		// Only m_Value is cleared; m_BestValue survives, so a one-round quest keeps its record
		// across rounds.
		foreach (StatQuestInfo statQuest in m_StatQuestList)
		{
			if (statQuest.m_OneRound)
			{
				statQuest.m_Value = 0.0f;
			}
		}
	}

	private void OnRoundEnd()
	{
		SaveStatQuestState();
	}

	private void OnStatChanged(string statName, float val)
	{
		foreach (StatQuestInfo statQuest in m_StatQuestList)
		{
			// A negative m_QuestIndex marks an entry not assigned to any slot, so its stats are
			// ignored.
			if (statQuest.m_QuestIndex >= 0)
			{
				if (statQuest.m_StatName == statName && statQuest.m_Value < statQuest.m_DesiredValue)
				{
					// A zero or negative report changes no progress, but still reaches the step
					// below, which records it as m_LastValue.
					if (val > 0.0f)
					{
						// Example with m_SubtractLast set: m_LastValue 3, val 5, m_Value 2. A
						// one-shot quest gets m_Value 2 (5 - 3), a many-shots quest gets m_Value 4
						// (2 + 5 - 3).
						if (statQuest.m_OneShot)
						{
							// A one-shot quest.

							if (statQuest.m_SubtractLast)
							{
								// Subtract what was reported before.
							
								statQuest.m_Value = val - statQuest.m_LastValue;
							}
							else
							{
								// Don't subtract what was reported before.

								statQuest.m_Value = val;
							}
						}
						else
						{
							// A many-shots quest.

							if (statQuest.m_SubtractLast)
							{
								// Subtract what was reported before.

								statQuest.m_Value += val - statQuest.m_LastValue;
							}
							else
							{
								// Don't subtract what was reported before.

								statQuest.m_Value += val;
							}
						}

						statQuest.m_BestValue = Mathf.Max(statQuest.m_BestValue, statQuest.m_Value);
					}

					// Once clamped, the m_Value < m_DesiredValue checks stop any further change or
					// reset of this quest.
					if (statQuest.m_Value >= statQuest.m_DesiredValue)
					{
						// Clamp to desired value.

						statQuest.m_Value = statQuest.m_DesiredValue;
					}
					else
					{
						// Not complete yet, remember the last value.

						statQuest.m_LastValue = val;
					}
				}

				// A second stat can wipe progress, but only on a quest that is not yet complete.
				if (statQuest.m_ResetStatName == statName && statQuest.m_Value < statQuest.m_DesiredValue)
				{
					// Just reset it.

					statQuest.m_Value = 0.0f;
				}
			}
		}
	}

	private void SaveStatQuestState()
	{
		for (int i=0; i<m_StatQuestList.Length; ++i)
		{
			StatQuestInfo statQuest = m_StatQuestList[i];

			// Each key stores the array position of the entry holding that slot, which Awake reads
			// back.
			if (statQuest.m_QuestIndex == 0)
			{
				PlayerPrefs.SetInt("Ride_StatQuest0_Index", i);

				if (statQuest.m_OneRound)
				{
					EncryptedPlayerPrefs.SetFloat("Ride_StatQuest0_Val", statQuest.m_BestValue);
				}
				else
				{
					EncryptedPlayerPrefs.SetFloat("Ride_StatQuest0_Val", statQuest.m_Value);
				}
			}
			else if (statQuest.m_QuestIndex == 1)
			{
				PlayerPrefs.SetInt("Ride_StatQuest1_Index", i);

				if (statQuest.m_OneRound)
				{
					EncryptedPlayerPrefs.SetFloat("Ride_StatQuest1_Val", statQuest.m_BestValue);
				}
				else
				{
					EncryptedPlayerPrefs.SetFloat("Ride_StatQuest1_Val", statQuest.m_Value);
				}
			}
			else if (statQuest.m_QuestIndex == 2)
			{
				PlayerPrefs.SetInt("Ride_StatQuest2_Index", i);

				if (statQuest.m_OneRound)
				{
					EncryptedPlayerPrefs.SetFloat("Ride_StatQuest2_Val", statQuest.m_BestValue);
				}
				else
				{
					EncryptedPlayerPrefs.SetFloat("Ride_StatQuest2_Val", statQuest.m_Value);
				}
			}
		}
	}

	public string GetQuestString(int questIndex)
	{
		string res = string.Empty;

		foreach (StatQuestInfo statQuest in m_StatQuestList)
		{
			if (statQuest.m_QuestIndex == questIndex)
			{
				if (statQuest.m_DisplayFloat)
				{
					res += statQuest.m_DisplayPrefix + " " + statQuest.m_DesiredValue.ToString("0.0");
				}
				else
				{
					// Example: desired 10, value 4, not float and not one-shot or one-round gives
					// prefix, " 10", suffix, then ", 6 to go".
					res += statQuest.m_DisplayPrefix + " " + Mathf.RoundToInt(statQuest.m_DesiredValue);
				}

				res += statQuest.m_DisplaySuffix;

				if (!statQuest.m_OneShot && !statQuest.m_OneRound)
				{
					res += ", ";

					if (statQuest.m_DisplayFloat)
					{
						res += (statQuest.m_DesiredValue - statQuest.m_Value).ToString("0.0");
					}
					else
					{
						res += string.Empty + Mathf.RoundToInt(statQuest.m_DesiredValue - statQuest.m_Value);
					}

					res += " to go";
				}
				else if (statQuest.m_OneShot || statQuest.m_OneRound)
				{
					res += ", Best is ";

					if (statQuest.m_DisplayFloat)
					{
						res += statQuest.m_BestValue.ToString("0.0");
					}
					else
					{
						res += string.Empty + Mathf.RoundToInt(statQuest.m_BestValue);
					}
				}

				break;
			}
		}

		return res;
	}

	/// <summary>
	/// Returns false both when the slot's quest is unfinished and when no entry holds that slot.
	/// </summary>
	public bool GetQuestComplete(int questIndex)
	{
		foreach (StatQuestInfo statQuest in m_StatQuestList)
		{
			if (statQuest.m_QuestIndex == questIndex)
			{
				if (statQuest.m_Value >= statQuest.m_DesiredValue)
				{
					return true;
				}

				break;
			}
		}

		return false;
	}

	public void SetNewQuest(int questIndex)
	{
		StatQuestInfo lastStatQuest = null;

		foreach (StatQuestInfo statQuest in m_StatQuestList)
		{
			if (statQuest.m_QuestIndex == questIndex)
			{
				lastStatQuest = statQuest;

				break;
			}
		}

		StatQuestInfo newStatQuest = null;

		// Keeps drawing random entries until one is unassigned or is the slot's current quest, so
		// the same quest can be drawn again.
		do
		{
			newStatQuest = m_StatQuestList[Random.Range(0, m_StatQuestList.Length)];
		}
		while (newStatQuest != lastStatQuest && newStatQuest.m_QuestIndex >= 0);

		if (lastStatQuest != null)
		{
			lastStatQuest.m_QuestIndex = -1;
		}

		if (newStatQuest != null)
		{
			// The chosen quest starts from zero, and SaveStatQuestState then stores the new slot
			// mapping.
			newStatQuest.m_Value = newStatQuest.m_BestValue = 0.0f;
			newStatQuest.m_QuestIndex = questIndex;
		}

		SaveStatQuestState();
	}

	[System.Serializable]
	public class StatQuestInfo
	{
		public int m_Level;
		public string m_StatName;
		public bool m_OneShot;
		public bool m_OneRound;
		public string m_ResetStatName;
		public string m_DisplayPrefix;
		public string m_DisplaySuffix;
		public float m_DesiredValue;
		public bool m_DisplayFloat;
		public float m_StartValue;
		public float m_Value;
		public float m_LastValue;
		public float m_BestValue;
		/// <summary>
		/// When set, each report is treated as a running total and only the growth since
		/// m_LastValue counts.
		/// </summary>
		public bool m_SubtractLast = true;
		/// <summary>
		/// -1 means unassigned; 0, 1 or 2 names the slot this entry fills.
		/// </summary>
		public int m_QuestIndex = -1;
	}
}
