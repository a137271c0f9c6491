using UnityEngine;

public class UpgradeCollectScript : MonoBehaviour {

	[System.Serializable]
	public class UpgradeInfo
	{
		public string m_UpgradeValue;				//actual value saved to PlayerPrefs (the upgrade string)
	}

	[System.Serializable]
	public class UpgradeGroupInfo
	{
		public string m_UpgradeName;				//the actual name of this upgrade group (also used to build the key to save to PlayerPrefs)
		public Transform m_VisualRef;				//visual object to "spawn"
		public GameObject[] m_ShowVisuals;			//list of objects to show when item is activated
		public GameObject[] m_HideVisuals;			//list of objects to hide when item is activated
		public AudioClip m_Clip;					//the audio clip to play

		public UpgradeInfo[] m_UpgradeList;			//list of all upgrades available (starting with the "Locked" upgrade)
		public int m_UnlockedIndex;					//level of the unlocked upgrade in int. The index of the UpgradeInfo that's unlocked.
	}

	public UpgradeGroupInfo[] m_UpgradeGroupList;	//the list of all upgrades available

	//private stuff
	private string m_UpgradeString;					//the string value of the upgrade. i.e. "Ride_Upg_EngineLevel2"
	public int m_CurrentUpgradeGroupIndex;			//the index of the current upgrade
	
	//private vars
	private ItemCollectScript m_ItemCollect;

	/// <summary>
	/// Runs the round-start setup directly so unlock levels are ready before the first round event
	/// arrives.
	/// </summary>
	void Awake()
	{
		//update the upgrades that were saved in playerprefs
		OnRoundStart ();

		m_ItemCollect = GetComponent<ItemCollectScript>();

		//register listeners
		MessageManagerScript.RoundStartEventList += OnRoundStart;
	}

	void Start()
	{
	}

	/// <summary>
	/// Removing the listener keeps the static event from calling into a destroyed object.
	/// </summary>
	void OnDestroy()
	{
		//unregister listeners
		MessageManagerScript.RoundStartEventList -= OnRoundStart;
	}

	//update the upgrade strings
	void OnRoundStart()
	{
		//setup all the string values first
		foreach(UpgradeGroupInfo group in m_UpgradeGroupList)
		{
			//save the base name of this upgrade
			m_UpgradeString = "Ride_Upg_" + group.m_UpgradeName;

			// Index 0 is always the locked entry; later entries get their position appended, e.g.
			// group "Engine" gives "Ride_Upg_EngineLocked", "Ride_Upg_Engine1",
			// "Ride_Upg_Engine2".
			int i = 0;
			foreach(UpgradeInfo info in group.m_UpgradeList)
			{
				if(i == 0)
					info.m_UpgradeValue = m_UpgradeString + "Locked";
				else
					info.m_UpgradeValue = m_UpgradeString + i;

				i ++;
			}
		}

		//then get the values stored in PlayerPrefs
		foreach(UpgradeGroupInfo group in m_UpgradeGroupList)
		{
			//save the base name of this upgrade
			m_UpgradeString = "Ride_Upg_" + group.m_UpgradeName;

			// The stored value is the full upgrade string, not a number; a missing key falls back
			// to the "Locked" string so index 0 matches.
			string currentUpgString = EncryptedPlayerPrefs.GetString(m_UpgradeString, m_UpgradeString + "Locked");

			int i = 0;
			foreach(UpgradeInfo info in group.m_UpgradeList)
			{
				// Matches against strings built in the first pass, so that pass must run first. If
				// nothing matches, m_UnlockedIndex keeps its previous value.
				if(currentUpgString == info.m_UpgradeValue)
				{
					group.m_UnlockedIndex = i;
					break;
				}

				i ++;
			}
		}
	}

	void OnActivateItem()
	{
		//deactivate the visuals
		foreach(UpgradeGroupInfo group in m_UpgradeGroupList)
		{
			//make sure all our power up models are not active
			foreach(GameObject obj in group.m_HideVisuals)
				obj.SetActiveRecursively(false);
		}

		//choose a random upgrade
		m_CurrentUpgradeGroupIndex = Random.Range(0, m_UpgradeGroupList.Length);
		UpgradeGroupInfo currentItem = m_UpgradeGroupList[m_CurrentUpgradeGroupIndex];
		
		//attach the visual prefab to the item
		if(m_ItemCollect)
		{
			//only show the powerup pickup if the upgrade is unlocked
			if(currentItem.m_UnlockedIndex != 0)
			{
				m_ItemCollect.m_VisualRef = currentItem.m_VisualRef;

				//get the power up model and show it since our game object is deactivated.
				foreach(GameObject obj in currentItem.m_ShowVisuals)
					obj.SetActiveRecursively(true);

				audio.clip = currentItem.m_Clip;
			}
			else
			{
				m_ItemCollect.m_VisualRef = null;
			}
		}
	}

	//public function for UI to call
	public void GetCurrentUpgrade(out string upgradeName, out int upgradeLevel)
	{
		// Reports the group picked by the last OnActivateItem; the level is the unlocked index, 0
		// meaning locked.
		UpgradeGroupInfo currentItem = m_UpgradeGroupList[m_CurrentUpgradeGroupIndex];
		upgradeName = currentItem.m_UpgradeName;
		upgradeLevel = currentItem.m_UnlockedIndex;
	}

	//plugs into the item collect script
	void OnItemCollected(GameObject collector)
	{
		//send this message to the collector
		collector.SendMessage("OnUpgradeCollected", gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
