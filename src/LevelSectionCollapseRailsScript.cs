using UnityEngine;

public class LevelSectionCollapseRailsScript : MonoBehaviour
{
	public GameObject m_RailPrefab;

	// Use this for initialization
	void Start()
	{
		foreach (Transform child in transform)
		{
			// Only children whose names exactly match the prefab's name count as rails.
			if (child.gameObject.name == m_RailPrefab.name)
			{
				// It's a rail, look for the collision.

				Transform coll = child.FindChild("Collision");
				// Setting the parent this way keeps the collision's world position.
				if (coll)
				{
					// Add it directly to this node instead.

					coll.parent = transform;
				}
			}
		}
	}
}
