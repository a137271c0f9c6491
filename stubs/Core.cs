// Stand-in for the Unity engine (UnityEngine namespace, 4.x API), which is not here: objects,
// components, scripts with their lifecycle messages, SendMessage, Invoke, Instantiate and Destroy.
// Host is the stand-in's own: the example and the tests build a scene and step it with it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object obj) { return obj != null && !obj.destroyed; }

		/// <summary>Copies the GameObject (of a component: its GameObject, giving back the copy's
		/// matching component) with its components and children; the copy wakes like a new object.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = source.Copy(null);
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			Host.Enable(copy.LiveScripts());
			if (original is Component)
				return copy.components[source.components.IndexOf((Component)original)];
			return copy;
		}

		/// <summary>Destroys a GameObject at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			// Only GameObjects are taken: a component passed here fails the cast, while Unity's
			// Destroy also removes a single component.
			Host.destroying.Add((GameObject)obj);
		}
	}

	public sealed class GameObject : Object
	{
		public string tag = "Untagged";
		public int layer;
		private bool m_Active = true;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Transform t = new Transform();
			t.gameObject = this;
			components.Add(t);
			Host.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return m_Active; } }
		internal bool activeInHierarchy
		{
			get { return m_Active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour && activeInHierarchy)
				Host.Enable(new List<MonoBehaviour> { component as MonoBehaviour });
			return component;
		}

		public void SetActive(bool value)
		{
			ChangeActive(() => m_Active = value);
		}

		public void SetActiveRecursively(bool state)
		{
			ChangeActive(() => { foreach (GameObject obj in Tree()) obj.m_Active = state; });
		}

		/// <summary>Scripts that turn live get Awake, all of them before any OnEnable; those that
		/// stop being live get OnDisable.</summary>
		private void ChangeActive(System.Action change)
		{
			List<MonoBehaviour> before = LiveScripts();
			change();
			List<MonoBehaviour> after = LiveScripts();
			foreach (MonoBehaviour script in before.Except(after)) script.Receive("OnDisable", null);
			Host.Enable(after.Except(before).ToList());
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		/// <summary>Calls the method of that name, at any visibility, on every script of an active
		/// object, with the value where the method takes one.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// The options are ignored: with RequireReceiver a message no script takes passes
			// silently here, where Unity logs an error.
			if (!activeInHierarchy) return;
			foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList())
				script.Receive(methodName, value);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return Host.objects.FirstOrDefault(obj => obj.tag == tag && obj.activeInHierarchy);
		}

		internal IEnumerable<GameObject> Tree()
		{
			yield return this;
			foreach (Transform child in transform.children.ToList())
				foreach (GameObject obj in child.gameObject.Tree()) yield return obj;
		}

		/// <summary>The scripts of this object and its children that are active.</summary>
		internal List<MonoBehaviour> LiveScripts()
		{
			return Tree().Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<MonoBehaviour>()).ToList();
		}

		internal GameObject Copy(Transform parent)
		{
			GameObject copy = new GameObject(name) { tag = tag, layer = layer, m_Active = m_Active };
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localAngle = transform.localAngle;
			foreach (Component component in components.Skip(1))
				copy.components.Add(component.CopyTo(copy));
			foreach (Transform child in transform.children)
				child.gameObject.Copy(copy.transform);
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }

		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		internal virtual Component CopyTo(GameObject owner)
		{
			// A shallow copy: fields keep pointing at the original's objects, even its own
			// children, while Unity's Instantiate points references inside the copied hierarchy at
			// the copy's matching objects.
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			return copy;
		}
	}

	public class MonoBehaviour : Component
	{
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		internal bool awake, started;

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Host.invokes.Add(new Host.Invocation { target = this, method = methodName, due = Host.time + time, repeat = repeatRate });
		}

		public void CancelInvoke(string methodName)
		{
			Host.invokes.RemoveAll(i => i.target == this && i.method == methodName);
		}

		internal override Component CopyTo(GameObject owner)
		{
			MonoBehaviour copy = (MonoBehaviour)base.CopyTo(owner);
			copy.awake = copy.started = false;
			return copy;
		}

		/// <summary>Calls this script's method of that name, if it has one.</summary>
		internal void Receive(string methodName, object value)
		{
			string key = GetType().FullName + "." + methodName;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method))
				methods[key] = method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
				method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { value }, null);
		}
	}

	public class Transform : Component, IEnumerable
	{
		private Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();
		/// <summary>
		/// One turn angle stands for the whole rotation, where Unity's Transform keeps a full 3D
		/// rotation.
		/// </summary>
		internal float localAngle;

		public Vector3 localPosition;

		private float angle { get { return (m_Parent == null ? 0f : m_Parent.angle) + localAngle; } }

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.position + Quaternion.Turn(m_Parent.angle, localPosition); }
			set { localPosition = m_Parent == null ? value : Quaternion.Turn(-m_Parent.angle, value - m_Parent.position); }
		}

		public Quaternion rotation
		{
			get { return new Quaternion { angle = angle }; }
			set { localAngle = value.angle - (m_Parent == null ? 0f : m_Parent.angle); }
		}

		public Vector3 up { get { return Quaternion.Turn(angle, Vector3.up); } }

		public Vector3 right
		{
			get { return Quaternion.Turn(angle, Vector3.right); }
			set { rotation = new Quaternion { angle = (float)System.Math.Atan2(value.y, value.x) }; }
		}

		/// <summary>Setting the parent keeps the world position and turn.</summary>
		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				Vector3 worldPosition = position;
				float worldAngle = angle;
				if (m_Parent != null) m_Parent.children.Remove(this);
				m_Parent = value;
				if (value != null) value.children.Add(this);
				position = worldPosition;
				localAngle = worldAngle - (value == null ? 0f : value.angle);
			}
		}

		public Transform FindChild(string name)
		{
			// Direct children by exact name only; Unity also takes a slash-separated path to a
			// deeper child.
			return children.FirstOrDefault(child => child.gameObject.name == name);
		}

		/// <summary>By index, so that children added during the loop do no harm.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}
	}

	public static class Host
	{
		internal class Invocation
		{
			public MonoBehaviour target;
			public string method;
			public double due;
			public float repeat;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<GameObject> destroying = new List<GameObject>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static double time;

		internal static void Enable(List<MonoBehaviour> scripts)
		{
			foreach (MonoBehaviour script in scripts)
				if (!script.awake)
				{
					script.awake = true;
					script.Receive("Awake", null);
				}
			foreach (MonoBehaviour script in scripts) script.Receive("OnEnable", null);
		}

		private static List<MonoBehaviour> Live()
		{
			return objects.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<MonoBehaviour>()).Where(s => s.awake).ToList();
		}

		/// <summary>Steps the world: Start where due, FixedUpdate, physics, Update, due invokes, and
		/// the destroys of the frame.</summary>
		public static void Step(int frames = 1)
		{
			for (int frame = 0; frame < frames; frame++)
			{
				foreach (MonoBehaviour script in Live().Where(s => !s.started))
				{
					script.started = true;
					script.Receive("Start", null);
				}
				// Exactly one FixedUpdate per Update, and no LateUpdate is ever sent; Unity runs
				// FixedUpdate as many times per frame as the fixed timestep needs.
				foreach (MonoBehaviour script in Live()) script.Receive("FixedUpdate", null);
				Physics.Simulate();
				foreach (MonoBehaviour script in Live()) script.Receive("Update", null);

				time += Time.deltaTime;
				Invocation next;
				while ((next = invokes.Where(i => i.due <= time + 1e-6).OrderBy(i => i.due).FirstOrDefault()) != null)
				{
					if (next.repeat > 0f) next.due += next.repeat;
					else invokes.Remove(next);
					if (next.target && next.target.gameObject.activeInHierarchy) next.target.Receive(next.method, null);
				}

				foreach (GameObject obj in destroying.ToList()) DestroyNow(obj);
				destroying.Clear();
			}
		}

		private static void DestroyNow(GameObject root)
		{
			foreach (GameObject obj in root.Tree().ToList())
			{
				if (obj.destroyed) continue;
				// Only OnDestroy is sent; Unity gives an enabled script OnDisable before
				// OnDestroy.
				foreach (MonoBehaviour script in obj.components.OfType<MonoBehaviour>())
					if (script.awake) script.Receive("OnDestroy", null);
				obj.destroyed = true;
				foreach (Component component in obj.components) component.destroyed = true;
				objects.Remove(obj);
			}
			root.transform.parent = null;
		}

		/// <summary>Ends the world, each script getting OnDestroy, and forgets time, invokes and prefs.</summary>
		public static void Clear()
		{
			foreach (GameObject obj in objects.ToList()) DestroyNow(obj);
			destroying.Clear();
			invokes.Clear();
			time = 0;
			PlayerPrefs.values.Clear();
			Random.generator = new System.Random(1);
		}
	}
}
