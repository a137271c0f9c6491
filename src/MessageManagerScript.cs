/*
 * Each game message is a static event paired with a static method that raises it; senders call the
 * method and listeners add or remove handlers on the event, so neither needs a reference to the
 * other. The events are static and outlive any object: a listener must remove its handler when it
 * goes, as StatManagerScript does in OnDestroy, or a destroyed script would still be called.
 * Handlers run at once, on the caller, in the order they were added. Stats take two hops:
 * SetStatEvent or IncStatEvent reaches StatManagerScript, which stores the value and raises
 * StatChangedEvent with the new total.
 */
using UnityEngine;

/// <summary>
/// The game's event hub: scripts subscribe to its static lists and fire them through the methods
/// named without "List". Firing a list with no subscriber does nothing.
/// </summary>
public class MessageManagerScript : MonoBehaviour
{
	public static event System.Action RoundStartEventList;

	public static void RoundStartEvent()
	{
		// The null check is needed because raising an event with no handlers would throw a
		// NullReferenceException; an exception in one handler skips those added after it.
		if (RoundStartEventList != null) RoundStartEventList();
	}

	public static event System.Action RoundEndEventList;

	public static void RoundEndEvent()
	{
		if (RoundEndEventList != null) RoundEndEventList();
	}

	public static event System.Action RestartGameEventList;

	public static void RestartGameEvent()
	{
		if (RestartGameEventList != null) RestartGameEventList();
	}

	public static event System.Action AttackEventList;

	public static void AttackEvent()
	{
		if (AttackEventList != null) AttackEventList();
	}

	public static event System.Action LevelSectionBoostEventList;

	public static void LevelSectionBoostEvent()
	{
		if (LevelSectionBoostEventList != null) LevelSectionBoostEventList();
	}

	public static event System.Action SavePlayerEventList;

	public static void SavePlayerEvent()
	{
		if (SavePlayerEventList != null) SavePlayerEventList();
	}

	public static event System.Action PimpDroidSpawnedEventList;

	public static void PimpDroidSpawnedEvent()
	{
		if (PimpDroidSpawnedEventList != null) PimpDroidSpawnedEventList();
	}

	public static event System.Action PlayerDeathVolumeEventList;

	public static void PlayerDeathVolumeEvent()
	{
		if (PlayerDeathVolumeEventList != null) PlayerDeathVolumeEventList();
	}

	public static event System.Action<bool> JumpEventList;

	public static void JumpEvent(bool jump)
	{
		if (JumpEventList != null) JumpEventList(jump);
	}

	public static event System.Action<Vector3> DirectionChangeEventList;

	public static void DirectionChangeEvent(Vector3 dir)
	{
		if (DirectionChangeEventList != null) DirectionChangeEventList(dir);
	}

	public static event System.Action<Vector3> RecenterPlayerEventList;

	public static void RecenterPlayerEvent(Vector3 recenterVec)
	{
		if (RecenterPlayerEventList != null) RecenterPlayerEventList(recenterVec);
	}

	public static event System.Action<string> SceneChangeEventList;

	public static void SceneChangeEvent(string sceneName)
	{
		if (SceneChangeEventList != null) SceneChangeEventList(sceneName);
	}

	public static event System.Action<string> SceneChangeInstantEventList;

	public static void SceneChangeInstantEvent(string sceneName)
	{
		if (SceneChangeInstantEventList != null) SceneChangeInstantEventList(sceneName);
	}

	public static event System.Action<string, float> SetStatEventList;

	public static void SetStatEvent(string statName, float val)
	{
		if (SetStatEventList != null) SetStatEventList(statName, val);
	}

	public static event System.Action<string, float> IncStatEventList;

	public static void IncStatEvent(string statName, float val)
	{
		// StatManagerScript stores the old total plus val, an unreported stat counting as 0:
		// IncStatEvent("Score", 50) on a stored 100 gives StatChangedEvent("Score", 150).
		if (IncStatEventList != null) IncStatEventList(statName, val);
	}

	public static event System.Action<string, float> StatChangedEventList;

	public static void StatChangedEvent(string statName, float val)
	{
		if (StatChangedEventList != null) StatChangedEventList(statName, val);
	}

	public static event System.Action<string, float> PlayerPrefFloatChangedEventList;

	public static void PlayerPrefFloatChangedEvent(string prefName, float val)
	{
		if (PlayerPrefFloatChangedEventList != null) PlayerPrefFloatChangedEventList(prefName, val);
	}
}
