using UnityEngine;

/// <summary>
/// An item the player can pick up. The item's other scripts choose what it holds when it turns
/// active; an item with no model shows nothing and can't be collected.
/// </summary>
public class ItemCollectScript : MonoBehaviour
{
	public Transform m_VisualRef;

	void OnEnable()
	{
		SendMessage("OnActivateItem", SendMessageOptions.DontRequireReceiver);

		//place the model on the item
		if (m_VisualRef)
		{
			Transform visual = (Transform)Instantiate(m_VisualRef, transform.position, transform.rotation);
			visual.parent = transform;
		}
	}

	void OnPlayerTouching(GameObject collector)
	{
		if (m_VisualRef)
		{
			collector.SendMessage("OnItemTrigger", gameObject, SendMessageOptions.DontRequireReceiver);
			SendMessage("OnItemCollected", collector, SendMessageOptions.DontRequireReceiver);

			//collected once
			gameObject.SetActive(false);
		}
	}
}
