using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each stat reported through SetStatEvent and IncStatEvent, and passes every change on as
/// StatChangedEvent with the stat's new total.
/// </summary>
public class StatManagerScript : MonoBehaviour
{
	private Dictionary<string, float> m_Stats = new Dictionary<string, float>();

	void Awake()
	{
		MessageManagerScript.SetStatEventList += OnSetStat;
		MessageManagerScript.IncStatEventList += OnIncStat;
	}

	void OnDestroy()
	{
		MessageManagerScript.SetStatEventList -= OnSetStat;
		MessageManagerScript.IncStatEventList -= OnIncStat;
	}

	private void OnSetStat(string statName, float val)
	{
		m_Stats[statName] = val;
		MessageManagerScript.StatChangedEvent(statName, val);
	}

	private void OnIncStat(string statName, float val)
	{
		OnSetStat(statName, GetStat(statName) + val);
	}

	/// <summary>
	/// A stat never reported is 0.
	/// </summary>
	public float GetStat(string statName)
	{
		float val;
		m_Stats.TryGetValue(statName, out val);
		return val;
	}
}
