// Stand-in for the Unity engine (UnityEngine namespace, 4.x API), which is not here: the math
// types, Time, Random and LayerMask that the game's scripts call. Rotations are about z only.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float magnitude { get { return (float)System.Math.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this * (1f / m) : zero; } }

		public float this[int axis]
		{
			get { return axis == 0 ? x : axis == 1 ? y : z; }
			set { if (axis == 0) x = value; else if (axis == 1) y = value; else z = value; }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			return a + (b - a) * Mathf.Clamp(t, 0f, 1f);
		}

		public override string ToString() { return string.Format("({0:0.0}, {1:0.0}, {2:0.0})", x, y, z); }
	}

	/// <summary>A turn about the z axis, in radians.</summary>
	public struct Quaternion
	{
		internal float angle;

		public static Quaternion identity { get { return new Quaternion(); } }

		internal static Vector3 Turn(float angle, Vector3 v)
		{
			float c = (float)System.Math.Cos(angle), s = (float)System.Math.Sin(angle);
			return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

		public Vector3 size { get { return extents * 2f; } }

		internal bool Contains(Vector3 p)
		{
			for (int a = 0; a < 3; a++)
				if (System.Math.Abs(p[a] - center[a]) > extents[a]) return false;
			return true;
		}

		internal bool Overlaps(Bounds o)
		{
			for (int a = 0; a < 3; a++)
				if (extents[a] + o.extents[a] - System.Math.Abs(center[a] - o.center[a]) <= 1e-4f) return false;
			return true;
		}
	}

	public static class Mathf
	{
		public static int RoundToInt(float f) { return (int)System.Math.Round(f); }
		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static float Abs(float f) { return System.Math.Abs(f); }
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with a fixed 1, so every run draws the same numbers; Unity seeds its generator by
		/// itself at start-up.
		/// </summary>
		internal static System.Random generator = new System.Random(1);

		/// <summary>A whole number from min up to, not including, max.</summary>
		public static int Range(int min, int max) { return max <= min ? min : generator.Next(min, max); }
	}

	/// <summary>One fixed step a frame: deltaTime and fixedDeltaTime are the same.</summary>
	public static class Time
	{
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
	}

	public struct LayerMask
	{
		/// <summary>
		/// Unity gives -1 for a layer name that no layer has; this stub instead adds any new name
		/// to its list and returns its index.
		/// </summary>
		private static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		private int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }

		/// <summary>Unity's built-in layers; any other name gets the next user layer from 8 up.</summary>
		public static int NameToLayer(string layerName)
		{
			if (!names.Contains(layerName)) names.Add(layerName);
			return names.IndexOf(layerName);
		}
	}
}
