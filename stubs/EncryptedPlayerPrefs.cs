// Stand-in for the EncryptedPlayerPrefs helper, which is not here: it keeps its values in PlayerPrefs.
using UnityEngine;

public static class EncryptedPlayerPrefs
{
	public static float GetFloat(string key, float defaultValue) { return PlayerPrefs.GetFloat(key, defaultValue); }
	public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }
	public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
	public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }
}
