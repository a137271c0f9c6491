// Stand-in for the Unity engine (UnityEngine namespace, 4.x API), which is not here: a small box
// physics. Each fixed step: gravity, the move by velocity (y first, then x), bodies pushed out of
// solid boxes with OnCollisionEnter / OnCollisionStay, OnTriggerStay while in a trigger; and Raycast.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Impulse }

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;
		internal Vector3 velocityChange;
		internal List<Collider> touching = new List<Collider>();

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		/// <summary>Taken into the velocity at the next fixed step (a mass of 1).</summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			velocityChange += mode == ForceMode.Impulse ? force : force * Time.fixedDeltaTime;
		}

		/// <summary>
		/// Sets the position at once; in Unity the body is moved during the next physics step.
		/// </summary>
		public void MovePosition(Vector3 position) { this.position = position; }
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;

		public abstract Bounds bounds { get; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = new Vector3(1f, 1f, 1f);

		public override Bounds bounds { get { return new Bounds(transform.position + center, size); } }
	}

	public struct ContactPoint
	{
		public Vector3 normal;
	}

	public class Collision
	{
		public GameObject gameObject;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Transform transform;
	}

	public static class Physics
	{
		private static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		private static IEnumerable<Collider> Colliders()
		{
			return Host.objects.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<Collider>()).Where(c => c.enabled);
		}

		internal static void Simulate()
		{
			float dt = Time.fixedDeltaTime;
			foreach (Rigidbody body in Host.objects.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<Rigidbody>()).ToList())
			{
				if (body.useGravity) body.velocity += gravity * dt;
				body.velocity += body.velocityChange;
				body.velocityChange = Vector3.zero;

				Collider own = body.collider;
				bool solid = own && own.enabled;
				Vector3 offset = own ? own.bounds.center - body.position : Vector3.zero;
				Vector3 position = body.position;
				Dictionary<Collider, List<ContactPoint>> contacts = new Dictionary<Collider, List<ContactPoint>>();
				position.z += body.velocity.z * dt;
				for (int axis = 1; axis >= 0; axis--)
				{
					position[axis] += body.velocity[axis] * dt;
					if (!solid) continue;
					foreach (Collider other in Colliders().Where(c => !c.isTrigger && c != own).ToList())
					{
						Bounds box = new Bounds(position + offset, own.bounds.size), wall = other.bounds;
						if (!box.Overlaps(wall)) continue;
						float side = box.center[axis] > wall.center[axis] ? 1f : -1f;
						position[axis] = wall.center[axis] + side * (wall.extents[axis] + box.extents[axis]) - offset[axis];
						Vector3 velocity = body.velocity;
						if (velocity[axis] * side < 0f) velocity[axis] = 0f;
						body.velocity = velocity;
						ContactPoint contact = new ContactPoint();
						contact.normal[axis] = side;
						if (!contacts.ContainsKey(other)) contacts[other] = new List<ContactPoint>();
						contacts[other].Add(contact);
					}
				}
				body.position = position;

				foreach (KeyValuePair<Collider, List<ContactPoint>> pair in contacts)
				{
					Collision collision = new Collision { gameObject = pair.Key.gameObject, contacts = pair.Value.ToArray() };
					// Only the moving body's object is told of a collision, and nothing is sent
					// when a contact ends, while Unity also tells the other object and sends
					// OnCollisionExit.
					body.gameObject.SendMessage(body.touching.Contains(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter", collision, SendMessageOptions.DontRequireReceiver);
				}
				body.touching = contacts.Keys.ToList();

				// Only OnTriggerStay is sent, and only to bodies with an enabled collider; Unity
				// also sends OnTriggerEnter and OnTriggerExit.
				if (!solid) continue;
				foreach (Collider trigger in Colliders().Where(c => c.isTrigger && c != own && c.bounds.Overlaps(own.bounds)).ToList())
					body.gameObject.SendMessage("OnTriggerStay", trigger, SendMessageOptions.DontRequireReceiver);
			}
		}

		/// <summary>The nearest enabled collider of an active object on a layer of the mask, leaving
		/// out any that holds the origin.</summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			float nearest = maxDistance + 1e-3f;
			bool found = false;
			foreach (Collider c in Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0))
			{
				Bounds box = c.bounds;
				if (box.Contains(origin)) continue;
				float enter = 0f, leave = nearest;
				for (int axis = 0; axis < 3 && enter <= leave; axis++)
				{
					float low = box.center[axis] - box.extents[axis] - origin[axis];
					float high = box.center[axis] + box.extents[axis] - origin[axis];
					if (System.Math.Abs(direction[axis]) < 1e-6f)
					{
						if (low > 0f || high < 0f) enter = float.MaxValue;
						continue;
					}
					float t1 = low / direction[axis], t2 = high / direction[axis];
					enter = Mathf.Max(enter, Mathf.Min(t1, t2));
					leave = Mathf.Min(leave, Mathf.Max(t1, t2));
				}
				if (enter <= leave)
				{
					nearest = enter;
					hitInfo.point = origin + direction * enter;
					hitInfo.transform = c.transform;
					found = true;
				}
			}
			return found;
		}
	}
}
