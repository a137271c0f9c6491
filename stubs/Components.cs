// Stand-in for the Unity engine (UnityEngine namespace, 4.x API), which is not here: camera,
// particles, audio and renderer components (their state only: nothing is drawn or heard),
// PlayerPrefs kept for the life of the process, and Resources, whose art is missing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TransparencySortMode { Default, Perspective, Orthographic }

	public class Camera : Component
	{
		public TransparencySortMode transparencySortMode;
	}

	public class ParticleSystem : Component
	{
		public float emissionRate;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleEmitter : Component
	{
		public float minEmission;
		public float maxEmission;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public static class PlayerPrefs
	{
		internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		private static T Get<T>(string key, T defaultValue)
		{
			object value;
			return values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }
	}

	public static class Resources
	{
		/// <summary>The art is missing: a blank placeholder sprite prefab named after the path.</summary>
		public static Object Load(string path, System.Type systemTypeInstance)
		{
			GameObject placeholder = new GameObject(path);
			placeholder.AddComponent<Renderer>();
			placeholder.AddComponent<tk2dAnimatedSprite>();
			return placeholder;
		}
	}
}
