/*
 * Runs a side-scrolling player. Start picks the rider and board sprites from saved upgrade
 * choices, applies their perks, spawns effect children and subscribes handlers to
 * MessageManagerScript events, which OnDestroy removes again. Each physics step, FixedUpdate casts
 * a ray downward to find run or slide surfaces and keeps a short grace timer after leaving them.
 * It also sets velocity along the surface and carries out the jump, double jump and flip requests
 * that the event handlers leave in flags. Update counts down power-up timers and ramps a
 * difficulty multiplier. UpdateAnim and UpdateSlideEffects run on repeating invokes and choose
 * animations and particle rates from the same shared fields.
 */
using UnityEngine;

public class PlayerScript : MonoBehaviour {
	/// <summary>
	/// Maps an upgrade name, matched after a "Char" or "Board" prefix against the saved choice, to
	/// the Resources path that is loaded for it.
	/// </summary>
	[System.Serializable]
	public class UpgradeResourceInfo
	{
		public string m_UpgradeName;
		public string m_ResourceName;
	}

	/// <summary>
	/// OnDirectionChange replaces this only when the sign of x flips.
	/// </summary>
	private Vector3 m_MoveDirection = Vector3.right;
	private bool m_ChangedMoveDirection = false;
	private bool m_OnSurface = false;
	private bool m_SkipSurfaceCheck = false;
	private Vector3 m_LastSafePos;
	/// <summary>
	/// Where the death volume was entered; a rescue snaps the player back here before lifting.
	/// </summary>
	private Vector3 m_DeathVolumePos;
	private bool m_DeathVolumeHit = false;
	/// <summary>
	/// True while a rescue lift is running; the collider stays disabled until the lift ends.
	/// </summary>
	private bool m_SavingDeath = false;
	/// <summary>
	/// While this is positive, entering a death volume rescues without spending a free save. Start
	/// sets it to 10 and a finished rescue sets it to 2.5 * timeScale.
	/// </summary>
	private float m_SavingDeathTimer = 0.0f;
	/// <summary>
	/// Free saves are spent only while boosting (see OnDeathVolumeEnter).
	/// </summary>
	private int m_FreeSaves = 0;
	
	/// <summary>
	/// Grace timer: each ground hit sets it to 0.25 and it decays only when the ray misses, so the
	/// player counts as grounded for a quarter second after leaving a surface.
	/// </summary>
	private float m_OnSurfaceTimer = 0.0f;
	private bool m_OnSlideSurface = false;
	private Vector3 m_SurfaceNormal;
	private Vector3 m_SurfaceRight;
	private float m_AttackTimer = 0.0f;
	private bool m_CanAttack = false;
	private float m_BoostTimer = 0.0f;
	private float m_MagnetTimer = 0.0f;
	private float m_CreditTimer = 0.0f;
	/// <summary>
	/// Seconds added to every Boost pickup duration.
	/// </summary>
	private float m_ExtraTimer = 0.0f;
	private bool m_DoubleCredit = false;
	/// <summary>
	/// Zero means no jump. A jump sets it to 0.001 and it then grows each physics step. Above 0.1 a
	/// flip may start, between 0.2 and 0.3 lift is sustained, and above 0.5 landing resets the jump
	/// state.
	/// </summary>
	private float m_JumpTimer = 0.0f;
	private bool m_CanJump = false;
	private bool m_CanDoubleJump = false;
	private bool m_CanFlip = false;
	private bool m_WantsJump = false;
	private bool m_WantsDoubleJump = false;
	/// <summary>
	/// Zero means no flip; once started it counts up in Update until a landing or a flip end resets
	/// it.
	/// </summary>
	private float m_FlipTimer = 0.0f;
	/// <summary>
	/// Flips done during boost in the current airborne spell; it sets the score tier.
	/// </summary>
	private float m_FlipCount = 0.0f;
	private Vector3 m_VelCalc;
	private Vector3 m_PrevPosition;
	public LayerMask m_FloorMask;
	private float m_BoundsYExtent = 0f;
	private float m_BoundsYSize = 0f;
	private int m_FlipAnimIndex = 0;
	private string m_CurrentAnim;
	private string m_CurrentBoardAnim;
	private GameObject m_RideAnimSpriteRes;
	public string[] m_RideSpriteResList;
	public UpgradeResourceInfo[] m_RideResList;
	private tk2dAnimatedSprite m_AnimSprite;
	private Vector3 m_RunAnimSpriteOffset;
	private Vector3 m_RideAnimSpriteOffset;
	private GameObject m_BoardAnimSpriteRes;
	public string[] m_BoardSpriteResList;
	public UpgradeResourceInfo[] m_BoardResList;
	private tk2dAnimatedSprite m_BoardAnimSprite;
	public Transform m_SlideEffectPrefab;
	private Transform m_SlideEffectRef;	
	public Transform m_MagnetEffectPrefab;
	private Transform m_MagnetEffectRef;
	public Transform m_BoostEffectPrefab;
	private Transform m_BoostEffectRef;
	public Transform m_CreditEffectPrefab;
	private Transform m_CreditEffectRef;
	public GameObject m_JumpSoundRef;

	public Transform m_SlideStartEffectPrefab;

	private float m_TotalDistanceTravelled = 0.0f;
	private float m_SlideDistanceTravelled = 0.0f;
	private float m_SlideTransitionCount = 0.0f;
	/// <summary>
	/// Set to "Board" while boosting so that board variants of each clip are played; empty
	/// otherwise.
	/// </summary>
	private string m_AnimPrefix = string.Empty;
	/// <summary>
	/// Set to one second by contact with a steep RunOn surface; while positive, no forward force is
	/// added in the air.
	/// </summary>
	private float m_AirControlTimer = 0.0f;

	////cached components
	private Transform m_Transform;
	private Rigidbody m_Rigidbody;
	private int m_SlideLayer;
	
	////velocity
	public float m_SlideVelocity = 10.0f;
	/// <summary>
	/// Set by the "HH" board and applied to slide speed only while boosting.
	/// </summary>
	private float m_SlideBoardMult = 1.0f;
	public float m_RunVelocity = 10.0f;
	private float m_SlideSurfaceMag = 1.0f;
	public float m_Boost = 1.25f;
	public float m_MaxDifficultyBoost = 1.5f;
	public float m_DifficultyBoostRate = 0.1f;
	/// <summary>
	/// Starts at 1 and grows by m_DifficultyBoostRate per second up to m_MaxDifficultyBoost,
	/// scaling both slide and run speed. With 0.1 and 1.5 it reaches the cap after 5 seconds.
	/// </summary>
	private float m_CurrentDifficultyBoost = 1.0f;
	private float m_FlipTime = 0.5f;
	public float m_InitialJumpVelocity = 10.0f;
	public float m_InitialSlideJumpVelocity = 10.0f;
	public float m_JumpVelocity = 10.0f;
	public float m_SlideJumpVelocity = 10.0f;
	public float m_DoubleJumpVelocity = 10.0f;


	/**********************************************
	 * MonoBehaviour
	 *********************************************/
	void Start()
	{
		// The collider's half-height and height set the ray origin and length in FixedUpdate and
		// the vertical sprite offsets below.
		m_BoundsYExtent = collider.bounds.extents.y;
		m_BoundsYSize = collider.bounds.size.y;
		m_PrevPosition = transform.position;

		//Get Ride char
		string resName = string.Empty;
		string chooseCharName = EncryptedPlayerPrefs.GetString("Ride_Upg_Choose_Char");
		// The first entry becomes the fallback resource, and an entry whose "Char" + name equals
		// the saved choice overrides it. With entries A and B and a saved "CharB", B's resource is
		// loaded; with no match, A's is used.
		foreach(UpgradeResourceInfo info in m_RideResList)
		{
			if(resName == string.Empty || "Char" + info.m_UpgradeName == chooseCharName)
				resName = info.m_ResourceName;

			if("Char" + info.m_UpgradeName == chooseCharName)
			{
				// The "Ride" skin makes running as fast as sliding; "PimpDroid" turns on double
				// credit for items and announces its spawn.
				if(info.m_UpgradeName == "Ride")
				{
					m_RunVelocity = m_SlideVelocity;
				}
				else if(info.m_UpgradeName == "PimpDroid")
				{
					m_DoubleCredit = true;
					MessageManagerScript.PimpDroidSpawnedEvent();
				}
			}
		}
	
		//Instantiate player skin
		m_RideAnimSpriteRes = (GameObject)Instantiate(Resources.Load(resName, typeof(GameObject)), transform.position, transform.rotation);
		if(m_RideAnimSpriteRes)
		{
			m_RideAnimSpriteRes.transform.localPosition += Vector3.forward * 0.5f;
			// The run offset lowers the sprite by the collider's half-height; the ride offset is
			// 0.66 higher, and UpdateSlideEffects switches between the two while boosting.
			m_RunAnimSpriteOffset = m_RideAnimSpriteRes.transform.localPosition + (Vector3.up * -m_BoundsYExtent);
			m_RideAnimSpriteOffset = m_RunAnimSpriteOffset + (Vector3.up * 0.66f);
			
			m_RideAnimSpriteRes.transform.localPosition = m_RunAnimSpriteOffset;
			m_RideAnimSpriteRes.transform.parent = transform;
			
			m_AnimSprite = m_RideAnimSpriteRes.GetComponent<tk2dAnimatedSprite>();
			m_AnimSprite.Play("Jump");
		}
		
		//Get Board char
		string boardResName = string.Empty;
		string chooseBoardName = EncryptedPlayerPrefs.GetString("Ride_Upg_Choose_Board");
		foreach(UpgradeResourceInfo info in m_BoardResList)
		{		
			// Same fallback rule as the rider list, using the "Board" prefix.
			if(boardResName == string.Empty || "Board" + info.m_UpgradeName == chooseBoardName)
				boardResName = info.m_ResourceName;

			if("Board" + info.m_UpgradeName == chooseBoardName)
			{
				// Board perks: "W" halves the boosted flip duration, "Eye" gives 3 free saves,
				// "HH" gives a 1.1 slide multiplier during boost, "Leop" starts with a 22-second
				// boost and "Tig" adds 5 seconds to each Boost pickup.
				if(info.m_UpgradeName == "W")
				{
					m_FlipTime *= 0.5f;
				}
				else if(info.m_UpgradeName == "Eye")
				{
					m_FreeSaves = 3;
				}
				else if(info.m_UpgradeName == "HH")
				{
					m_SlideBoardMult = 1.1f;
				}
				else if(info.m_UpgradeName == "Leop")
				{
					m_BoostTimer = 22f;
				}
				else if(info.m_UpgradeName == "Tig")
				{
					m_ExtraTimer = 5f;
				}
			}
		}

		//Instantiate board skin
		m_BoardAnimSpriteRes = (GameObject)Instantiate(Resources.Load(boardResName, typeof(GameObject)), transform.position, transform.rotation);
		if(m_BoardAnimSpriteRes)
		{
			m_BoardAnimSpriteRes.transform.localPosition += Vector3.forward * 0.25f;
			// Together with the next line, this moves the board down by half the height minus
			// 0.66, matching the ride offset.
			m_BoardAnimSpriteRes.transform.position += Vector3.up * -m_BoundsYExtent;
			m_BoardAnimSpriteRes.transform.position += Vector3.up * 0.66f;
			m_BoardAnimSpriteRes.transform.parent = transform;
			
			m_BoardAnimSprite = m_BoardAnimSpriteRes.GetComponent<tk2dAnimatedSprite>();
		}

		//Create slide effect instance
		if(m_SlideEffectPrefab)
		{
			Vector3 slideEffectStartPos = transform.position;
			// Places the slide particles at the collider's bottom edge.
			slideEffectStartPos += Vector3.up * -m_BoundsYExtent;
			m_SlideEffectRef = (Transform)Instantiate(m_SlideEffectPrefab, slideEffectStartPos, Quaternion.identity);
			m_SlideEffectRef.parent = transform;
		}		
		
		//Create magnet effect instance
		if(m_MagnetEffectPrefab)
		{
			m_MagnetEffectRef = (Transform)Instantiate(m_MagnetEffectPrefab, transform.position, Quaternion.identity);
			m_MagnetEffectRef.parent = transform;
		}		
		
		//Create boost effect instance
		if(m_BoostEffectPrefab)
		{
			m_BoostEffectRef = (Transform)Instantiate(m_BoostEffectPrefab, transform.position, Quaternion.identity);
			m_BoostEffectRef.parent = transform;
		}		
		
		//Create credit effect instance
		if(m_CreditEffectPrefab)
		{
			m_CreditEffectRef = (Transform)Instantiate(m_CreditEffectPrefab, transform.position, Quaternion.identity);
			m_CreditEffectRef.parent = transform;
		}
		
		m_Transform = transform;
		m_Rigidbody = rigidbody;
		
		// FixedUpdate compares this layer index with the hit object's layer to tell slide surfaces
		// from run surfaces.
		m_SlideLayer = LayerMask.NameToLayer("SlideOn");
		
		// The integer overload of Random.Range excludes its upper bound, so this yields 1.
		// PlayJumpAnim then advances the index between 1 and 2.
		m_FlipAnimIndex = Random.Range(1, 2);
		// Gives a ten-second opening window in which death volumes rescue without cost.
		m_SavingDeathTimer = 10f;
		
		// Animation and particle state are polled on fixed intervals, not every frame.
		InvokeRepeating("UpdateAnim", 0.2f, 0.2f);		
		InvokeRepeating("UpdateSlideEffects", 0.10f, 0.10f);
		
		// Every subscription here has a matching removal in OnDestroy; keep the two lists in step.
		MessageManagerScript.RestartGameEventList += OnRestartGame;		
		MessageManagerScript.RecenterPlayerEventList += OnRecenter;
		MessageManagerScript.JumpEventList += OnJump;
		MessageManagerScript.AttackEventList += OnAttack;
		MessageManagerScript.DirectionChangeEventList += OnDirectionChange;
		MessageManagerScript.LevelSectionBoostEventList += OnLevelSectionBoost;
		MessageManagerScript.SavePlayerEventList += OnSavePlayer;
	}
	
	void OnDestroy()
	{
		MessageManagerScript.RestartGameEventList -= OnRestartGame;		
		MessageManagerScript.RecenterPlayerEventList -= OnRecenter;
		MessageManagerScript.JumpEventList -= OnJump;
		MessageManagerScript.AttackEventList -= OnAttack;
		MessageManagerScript.DirectionChangeEventList -= OnDirectionChange;
		MessageManagerScript.LevelSectionBoostEventList -= OnLevelSectionBoost;
		MessageManagerScript.SavePlayerEventList -= OnSavePlayer;
	}

	private void OnRestartGame()
	{
		Destroy(gameObject);
	}
	
	private void OnRecenter(Vector3 recenterVec)
	{
		// When the world is shifted, stored world positions move with it. With a shift of -1000 on
		// x, the next distance step sees no 1000-unit jump and rescue targets stay valid.
		m_PrevPosition += recenterVec;
		m_LastSafePos += recenterVec;
		m_DeathVolumePos += recenterVec;
	}
	
	/// <summary>
	/// Jump input is a held state. Releasing it after the grace timer has run out arms a double
	/// jump if one is left, and arms a flip; during boost a flip is armed only when none is
	/// running.
	/// </summary>
	private void OnJump(bool jump)
	{
		m_WantsJump = jump;
		
		if(m_OnSurfaceTimer <= 0.0f && !m_WantsJump)
		{
			if(m_CanDoubleJump)
				m_WantsDoubleJump = true;
			
			if(m_BoostTimer > 0.0f)
				m_CanFlip = m_FlipTimer <= 0.0f;
			else
				m_CanFlip = true;
		}
		
		// After a death volume is entered, jump input is ignored.
		if(m_DeathVolumeHit)
			m_WantsJump = false;
	}
	
	private void OnAttack()
	{	
		// An attack is blocked while grounded on a slide surface. m_CanAttack is set again on
		// every ground hit in FixedUpdate.
		bool blockAttack = m_OnSurfaceTimer > 0.0f && m_OnSlideSurface;		
		if(m_CanAttack && !blockAttack)
		{
			m_CanAttack = false;			
			// The dash lasts 0.5 * timeScale seconds with gravity off, no vertical speed and 1.25
			// times the run speed. Update turns gravity back on when the timer ends, and landing
			// on a slide ends the dash early.
			m_AttackTimer = 0.5f * Time.timeScale;
			
			m_Rigidbody.useGravity = false;
			Vector3 newVelocity = m_Rigidbody.velocity;
			newVelocity.x = m_RunVelocity * 1.25f;
			newVelocity.y = 0.0f;
			m_Rigidbody.velocity = newVelocity;
		}
	}
	
	private void OnDirectionChange(Vector3 dir)
	{
		// The product is negative only when the signs differ, so a request in the same direction
		// or with zero x is ignored.
		if(m_MoveDirection.x * dir.x < 0.0f)
		{
			m_MoveDirection = dir;
			m_ChangedMoveDirection = true;
		}
	}
	
	private void OnDeathVolumeEnter()
	{
		// A rescue happens when a free save is available while boosting, or while the saving-death
		// window is still open.
		if((m_FreeSaves > 0 && m_BoostTimer > 0) || m_SavingDeathTimer > 0.0f)
		{
			m_DeathVolumePos = transform.position;
			m_DeathVolumeHit = true;
			
			// A free save is spent only when the window does not already cover the rescue.
			if(m_FreeSaves > 0 && m_SavingDeathTimer <= 0.0f)
			{
				m_FreeSaves--;
			}

			// OnSavePlayer acts only because m_DeathVolumeHit was just set.
			OnSavePlayer();			
		}
		else if(!m_DeathVolumeHit)
		{
			m_DeathVolumePos = transform.position;

			//update stats before dying		
			m_SlideDistanceTravelled = 0.0f;	
			m_SlideTransitionCount = 0.0f;
			m_FlipCount = 0.0f;
			
			MessageManagerScript.SetStatEvent("SlideCount", 0.0f);
			MessageManagerScript.SetStatEvent("FlipCount", 0.0f);
			MessageManagerScript.SetStatEvent("Distance", 0.0f);
			MessageManagerScript.SetStatEvent("SlideDistance", 0.0f);

			PlayJumpAnim();			
			m_DeathVolumeHit = true;			
			
			// Cancelling first keeps repeated entries from stacking kills. An OnSavePlayer
			// arriving within 2.5 * timeScale seconds cancels the kill.
			CancelInvoke("DeathVolumeKill");
			Invoke("DeathVolumeKill", 2.5f * Time.timeScale);
			
			MessageManagerScript.PlayerDeathVolumeEvent();		
		}
	}
	
	private void DeathVolumeKill()
	{
		// Reaches OnDied on this object, and on any other component of this GameObject that has an
		// OnDied.
		SendMessage("OnDied", gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	private void OnLevelSectionBoost()
	{
	}
	
	private void OnSavePlayer()
	{
		// Acts only when a death is pending and no rescue is already running. The collider is
		// disabled so the player can pass through geometry while being lifted.
		if(m_DeathVolumeHit && !m_SavingDeath)
		{
			CancelInvoke("DeathVolumeKill");		
		
			rigidbody.velocity = Vector3.zero;
			transform.position = m_DeathVolumePos;
			
			m_DeathVolumeHit = false;		
			m_SavingDeath = true;			
			collider.enabled = false;
			
			// Casts downward from 250 units above, at x offsets 0, 10, 20, 30 and 40, over 250
			// units against the floor mask. The first hit makes the safe point 5 units above that
			// floor; with no hit, the last grounded position is kept.
			for(float i = 0.0f; i < 50.0f; i += 10.0f)
			{
				RaycastHit hit;
				if( Physics.Raycast( transform.position + (Vector3.right * i) + (Vector3.up * 250), -Vector3.up, out hit, 250f, m_FloorMask ) )
				{
					m_LastSafePos = hit.point;
					m_LastSafePos.y += 5f;
					break;
				}
			}
		}
	}
	
	private void OnDied(GameObject damageCauser)
	{	
		// Ends the round and switches to "Scene_End".
		MessageManagerScript.RoundEndEvent();
		MessageManagerScript.SceneChangeEvent("Scene_End");
	}
	
	private void OnBrakePlayer()
	{
		Vector3 vel = rigidbody.velocity;
		// Resets horizontal speed to the base run velocity, without difficulty or boost scaling.
		vel.x = m_RunVelocity;
		rigidbody.velocity = vel;
	}

	private void OnUpgradeCollected(GameObject upgradeItem)
	{
		UpgradeCollectScript upgradeScript = upgradeItem.GetComponent<UpgradeCollectScript>();
		if(upgradeScript)
		{
			string upgradeEffect;
			int upgradeLevel;
			upgradeScript.GetCurrentUpgrade(out upgradeEffect, out upgradeLevel);
			
			if(upgradeEffect == "Boost")
			{
				// The duration is level * 5 * timeScale seconds and replaces any running boost.
				// Level 2 at timeScale 1 with the "Tig" board gives 2 * 5 + 5 = 15 seconds.
				m_BoostTimer = upgradeLevel * (5.0f * Time.timeScale) + m_ExtraTimer;
			}
			else if(upgradeEffect == "Magnet")
			{
				m_MagnetTimer = upgradeLevel * (5.0f * Time.timeScale);
			}
			else if(upgradeEffect == "Credit")
			{
				m_CreditTimer = upgradeLevel * (5.0f * Time.timeScale);
			}
		}
	}
	
	private void OnItemTrigger(GameObject item)
	{
		// Passes each active effect on to the touched item as a message.
		if(m_MagnetTimer > 0.0f)
		{
			item.SendMessage("OnStartMagnetTracking", SendMessageOptions.DontRequireReceiver);
		}
		
		if(m_CreditTimer > 0.0f)
		{
			item.SendMessage("OnUpgradeCredit", SendMessageOptions.DontRequireReceiver);
		}		
		
		if(m_DoubleCredit)
		{
			item.SendMessage("OnDoubleCredit", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void UpdateSlideEffects()
	{
		if(m_SlideEffectRef)
		{
			if(m_OnSlideSurface && m_OnSurfaceTimer > 0.0f)
			{
				// The emission rate follows speed: moving at 12 units per second gives 60.
				m_SlideEffectRef.particleEmitter.minEmission = rigidbody.velocity.magnitude * 5.0f;
				m_SlideEffectRef.particleEmitter.maxEmission = rigidbody.velocity.magnitude * 5.0f;
			}
			else
			{
				m_SlideEffectRef.particleEmitter.minEmission = 0.0f;
				m_SlideEffectRef.particleEmitter.maxEmission = 0.0f;
			}
		}
		
		if(m_MagnetEffectRef)
		{
			if(m_MagnetTimer > 0.0f)
			{
				m_MagnetEffectRef.particleEmitter.minEmission = 3.0f;
				m_MagnetEffectRef.particleEmitter.maxEmission = 3.0f;
			}
			else
			{
				m_MagnetEffectRef.particleEmitter.minEmission = 0.0f;
				m_MagnetEffectRef.particleEmitter.maxEmission = 0.0f;
			}
		}
		
		if(m_CreditEffectRef)
		{
			if(m_CreditTimer > 0.0f)
			{
				m_CreditEffectRef.particleEmitter.minEmission = 3.0f;
				m_CreditEffectRef.particleEmitter.maxEmission = 3.0f;
			}
			else
			{
				m_CreditEffectRef.particleEmitter.minEmission = 0.0f;
				m_CreditEffectRef.particleEmitter.maxEmission = 0.0f;
			}
		}
		
		if(m_BoostEffectRef)
		{
			if(m_BoostTimer > 0.0f)
			{
				// Switching the animation prefix and the rider height happens inside this block,
				// so it depends on a boost effect prefab being assigned.
				m_AnimPrefix = "Board";
				m_RideAnimSpriteRes.transform.localPosition = m_RideAnimSpriteOffset;
			}
			else
			{
				m_AnimPrefix = string.Empty;
				m_RideAnimSpriteRes.transform.localPosition = m_RunAnimSpriteOffset;
			}
			
			if(m_BoostTimer > 0.0f && !m_SavingDeath)
			{
				// Every 0.1-second tick, the boost trail turns 25% of the way toward the current
				// velocity direction.
				m_BoostEffectRef.right = Vector3.Lerp(m_BoostEffectRef.right, rigidbody.velocity.normalized, 0.25f);
				m_BoostEffectRef.particleEmitter.minEmission = rigidbody.velocity.magnitude * 5.0f;
				m_BoostEffectRef.particleEmitter.maxEmission = rigidbody.velocity.magnitude * 5.0f;
			}
			else
			{
				m_BoostEffectRef.particleEmitter.minEmission = 0.0f;
				m_BoostEffectRef.particleEmitter.maxEmission = 0.0f;
			}
		}
	}

	void OnCollisionStay(Collision collisionInfo)
	{
		if(collisionInfo.gameObject.layer == LayerMask.NameToLayer("RunOn"))
		{
			foreach(ContactPoint contactPoint in collisionInfo.contacts)
			{
				// Contact normals with y below 0.2 belong to walls or ceilings, not floors. Each
				// such contact pushes the player away a little and suspends air control for one
				// second.
				if(contactPoint.normal.y < 0.2f)
				{
					m_AirControlTimer = 1.0f;
					rigidbody.AddForce(contactPoint.normal * 0.1f, ForceMode.Impulse);
				}
			}
		}
	}
	
	void OnCollisionEnter(Collision collisionInfo)
	{
		if(collisionInfo.gameObject.layer == LayerMask.NameToLayer("RunOn"))
		{
			foreach(ContactPoint contactPoint in collisionInfo.contacts)
			{
				if(contactPoint.normal.y < 0.2f)
				{
					m_AirControlTimer = 1.0f;
					// On first contact with a steep surface, an impulse opposite the move
					// direction knocks the player back.
					rigidbody.AddForce(m_MoveDirection * -1.0f, ForceMode.Impulse);	
				}
			}
		}
	}
	
	void OnTriggerStay(Collider other)
	{
		if(other.tag == "Pickup")
		{
			// Pickups are told every physics step for as long as they overlap.
			other.SendMessage("OnPlayerTouching", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	void PlayJumpAnim()
	{
		// Advances the flip variant 1 → 2 → 1 for the next boosted flip.
		m_FlipAnimIndex++;
		if(m_FlipAnimIndex > 2)
			m_FlipAnimIndex = 1;

		m_CurrentAnim = m_AnimPrefix + "Jump";
		m_AnimSprite.Play(m_CurrentAnim);
		// Clears any completion callback so it cannot fire over this clip.
		m_AnimSprite.animationCompleteDelegate = null;

		//play board anim
		if(m_AnimPrefix == "Board" && m_CurrentBoardAnim != m_CurrentAnim)
		{
			m_BoardAnimSprite.renderer.enabled = true;
			m_BoardAnimSprite.Play(m_CurrentAnim);
			m_CurrentBoardAnim = m_CurrentAnim;
		}
	}

	/// <summary>
	/// Invoked m_FlipTime * timeScale after a boosted flip starts. It returns to the jump clip only
	/// when airborne and not attacking.
	/// </summary>
	void FlipAnimEnd()
	{
		m_FlipTimer = 0.0f;
		if(m_AttackTimer <= 0.0f && m_OnSurfaceTimer <= 0.0f)
		{
			PlayJumpAnim();
		}		
	}

	void FlipAnimCompleteDelegate(tk2dAnimatedSprite sprite, int clipId)
	{
		// Ends the flip and always returns to the jump clip, with none of the checks in
		// FlipAnimEnd.
		m_FlipTimer = 0.0f;
		PlayJumpAnim();
	}


	void UpdateAnim()
	{		
		// Priority order: attack, then grounded (slide variants or run), then flipping, then jump.
		if(m_AttackTimer > 0.0f)
		{
			string atkAnim = m_AnimPrefix + "Attack";
			if(atkAnim != m_CurrentAnim)
			{
				m_CurrentAnim = atkAnim;
				m_AnimSprite.Play(m_CurrentAnim);
				m_AnimSprite.animationCompleteDelegate = null;
			}
		}
		else if(m_OnSurfaceTimer > 0.0f)
		{
			if(m_OnSlideSurface)
			{
				string slideAnim = string.Empty;				
				// A normal y above 0.95 counts as flat; otherwise a surface whose right axis
				// points upward counts as uphill.
				if(m_SurfaceNormal.y > 0.95f)
				{
					slideAnim = m_AnimPrefix + "Slide";
				}
				else if(m_SurfaceRight.y > 0.0f)
				{
					slideAnim = m_AnimPrefix + "SlideUp";
				}
				else
				{
					slideAnim = m_AnimPrefix + "SlideDown";
				}
				
				if(slideAnim != m_CurrentAnim)
				{
					m_CurrentAnim = slideAnim;
					m_AnimSprite.Play(m_CurrentAnim);
					m_AnimSprite.animationCompleteDelegate = null;
				}
			}
			else if(m_CurrentAnim != m_AnimPrefix + "Run")
			{
				m_CurrentAnim = m_AnimPrefix + "Run";	
				m_AnimSprite.Play(m_CurrentAnim);
				m_AnimSprite.animationCompleteDelegate = null;
			}
		}
		else if(m_FlipTimer > 0.0f)
		{
			// Boosted flips alternate numbered clips and end on a timer; unboosted flips use the
			// single "Flip" clip.
			if(m_BoostTimer > 0.0f)
			{
				string flipAnim = m_AnimPrefix + "Flip" + m_FlipAnimIndex;
				if(m_CurrentAnim != flipAnim)
				{
					m_CurrentAnim = flipAnim;
					m_AnimSprite.Play(flipAnim);
					CancelInvoke("FlipAnimEnd");
					Invoke("FlipAnimEnd", m_FlipTime * Time.timeScale);
				}
			}
			else if(m_CurrentAnim != m_AnimPrefix + "Flip")
			{
				m_CurrentAnim = m_AnimPrefix + "Flip";
				m_AnimSprite.Play(m_CurrentAnim);
				m_AnimSprite.animationCompleteDelegate = null;
			}
		}
		else if(m_FlipTimer <= 0.0f && m_CurrentAnim != (m_AnimPrefix + "Jump"))
		{
			PlayJumpAnim();
		}

		//play board anim
		if(m_AnimPrefix == "Board" && m_CurrentBoardAnim != m_CurrentAnim)
		{
			m_BoardAnimSprite.renderer.enabled = true;
			m_BoardAnimSprite.Play(m_CurrentAnim);
			m_CurrentBoardAnim = m_CurrentAnim;
		}
		else if(m_AnimPrefix != "Board")
		{
			m_BoardAnimSprite.renderer.enabled = false;
			m_CurrentBoardAnim = null;
		}
	}	
	
	
	void FixedUpdate()
	{	
		m_AirControlTimer = Mathf.Max(m_AirControlTimer - Time.fixedDeltaTime, 0.0f);
		
		// Only horizontal movement counts as distance. m_PrevPosition is stored at the end of each
		// step and shifted on recenter.
		float changeX = Mathf.Abs(m_Transform.position.x - m_PrevPosition.x);
		m_TotalDistanceTravelled += changeX;
	
		// The ray starts at the top of the collider, so its full height reaches exactly the bottom
		// edge. It is doubled on slides to keep contact on descents, and set to 250 during a
		// rescue to find a floor far below.
		float dist = m_BoundsYSize;
		
		if(m_SavingDeath)
		{
			dist = 250.0f;
		}
		else if(m_OnSlideSurface && m_OnSurfaceTimer > 0.0f)
		{
			dist *= 2.0f;
		}
		
		RaycastHit hit;
		if( Physics.Raycast( m_Transform.position + (Vector3.up * m_BoundsYExtent), -Vector3.up, out hit, dist, m_FloorMask ) )
		{
			// Floor-mask hits tagged "DeathVolume" are not treated as ground.
			if(hit.transform.tag != "DeathVolume")
			{
				if(m_SavingDeath)
				{
					Vector3 vel = m_Rigidbody.velocity;
					vel.y = 0.0f;
					m_Rigidbody.velocity = vel;
				
					collider.enabled = true;
					m_SavingDeath = false;
					// The rescue ends on the first real floor hit: vertical speed is dropped, the
					// collider comes back on and a 2.5-second free-rescue window opens.
					m_SavingDeathTimer = 2.5f * Time.timeScale;
				}
				else
				{
					// The slope is taken from the hit object's transform axes, not from
					// hit.normal.
					m_SurfaceNormal = hit.transform.up;
					m_SurfaceRight = hit.transform.right;

					bool wasOnSlide = m_OnSlideSurface;
					m_OnSlideSurface = m_SlideLayer == hit.transform.gameObject.layer; 

					bool enterGroundDist = false;
					// Moving from non-slide ground onto a slide spawns the start effect and adds
					// to the slide combo.
					if(!wasOnSlide && m_OnSlideSurface)
					{
						GameObject.Instantiate(m_SlideStartEffectPrefab, hit.point, Quaternion.identity);
						m_SlideTransitionCount++;
						
						MessageManagerScript.SetStatEvent("SlideCount", m_SlideTransitionCount);
					}

					if(!m_OnSlideSurface)
					{
						enterGroundDist = true;
					}
					else if(m_AttackTimer > 0.0f)
					{
						m_AttackTimer = 0.0f;
						m_Rigidbody.useGravity = true;
					}
				
					// Touching run ground turns slide distance into score: distance * 5 * max(1,
					// transitions). Twenty units with 3 transitions scores 300, and then the combo
					// resets.
					if(enterGroundDist && m_SlideDistanceTravelled > 0.0f)
					{
						MessageManagerScript.IncStatEvent("Score", (m_SlideDistanceTravelled * 5.0f) * Mathf.Max(1.0f, m_SlideTransitionCount));

						MessageManagerScript.SetStatEvent("SlideCount", 0.0f);					
						if(m_OnSlideSurface)
						{
							m_SlideTransitionCount = 1.0f;
						}
						else
						{
							m_SlideTransitionCount = 0.0f;
						}
						m_SlideDistanceTravelled = 0.0f;
					}
					
					// Landing resets only outside the early jump window (0 < timer ≤ 0.5), so a
					// ray that still reaches the ground right after take-off does not cancel the
					// jump.
					if(m_JumpTimer <= 0.0f || m_JumpTimer > 0.5f)
					{
						MessageManagerScript.SetStatEvent("FlipCount", 0.0f);
					
						m_OnSurfaceTimer = 0.25f;
						m_CanFlip = false;
						m_JumpTimer = 0.0f;
						m_FlipTimer = 0.0f;
						m_FlipCount = 0.0f;

						m_LastSafePos = transform.position;
					}
					
					// A jump is re-armed only after the button is released, so holding it does not
					// keep jumping.
					if(!m_WantsJump)
					{
						m_CanJump = true;
						m_CanDoubleJump = true;
						m_WantsDoubleJump = false;
					}
					
					m_CanAttack = true;
					
					Vector3 newPos = hit.point + (Vector3.up * m_BoundsYExtent);
					// On a slide below full resting height, the body is placed a fraction of its
					// half-height above the hit point: 0.66 on flat ground, 0.4 on slopes.
					if(m_OnSurfaceTimer > 0.0f && m_OnSlideSurface)
					{
						if(m_Rigidbody.position.y < newPos.y)
						{	
							float mult = 0.66f;
							if(m_SurfaceNormal.y < 0.95f)
							{
								mult = 0.4f;
							}
				
							m_Rigidbody.MovePosition(hit.point + (Vector3.up * (m_BoundsYExtent * mult)));
							m_PrevPosition.y = rigidbody.position.y;
						}
					}
					
					if(m_OnSurfaceTimer > 0 && m_OnSlideSurface)
					{
						// The cross product of the normal with forward runs along the surface: an
						// up normal (0,1,0) gives (1,0,0).
						Vector3 direction = Vector3.Cross(m_SurfaceNormal, Vector3.forward);

						m_Rigidbody.velocity = direction * m_SlideVelocity;
					}
				}
			}
		}
		else
		{
			// With no hit, the grace timer decays, and the slide flag clears only once it has run
			// out.
			m_OnSurfaceTimer = Mathf.Max(m_OnSurfaceTimer - Time.fixedDeltaTime, 0.0f);
			if(m_OnSurfaceTimer <= 0.0f)
			{
				m_OnSlideSurface = false;
			}
		}

		// The timer is above 0.24 only in a step whose ray hit, so slide distance builds only
		// while in real contact. It is scaled by difficulty and by boost.
		if(m_OnSlideSurface && m_OnSurfaceTimer > 0.24f)
		{
			float slideDist = changeX;
			slideDist *= m_CurrentDifficultyBoost;
			
			if(m_BoostTimer > 0.0f)
			{
				slideDist *= m_Boost;
			}
			
			m_SlideDistanceTravelled += slideDist;
		}				
		
		float slideVel = m_SlideVelocity * m_CurrentDifficultyBoost;
		float runVel = m_RunVelocity * m_CurrentDifficultyBoost;
		// Boosting makes run speed equal the boosted slide speed. With slide 10, difficulty 1.2,
		// "HH" 1.1 and boost 1.25, that is 16.5.
		if(m_BoostTimer > 0.0f)
		{
			slideVel *= m_SlideBoardMult;
			slideVel *= m_Boost;
			
			runVel = slideVel;
		}
		
		if(m_OnSurfaceTimer > 0)
		{
			Vector3 direction = Vector3.Cross(m_SurfaceNormal, Vector3.forward);
			
			//surface trajectory
			if(m_OnSlideSurface)
			{
				// Velocity is only raised to the minimum, so faster motion is kept.
				if(m_Rigidbody.velocity.magnitude < slideVel)
				{
					m_Rigidbody.velocity = direction * slideVel;
				}
			}
			
			if(!m_OnSlideSurface)
			{
				if(m_Rigidbody.velocity.magnitude < runVel)
				{
					m_Rigidbody.velocity = direction * runVel;
				}
			}
		}
		else if(m_SavingDeath)
		{
			Vector3 velocity = m_Rigidbody.velocity;

			// The player rises at 20 until more than 5 units above the safe point (10 above the
			// floor hit), then rises at 5 with the collider on and a forward push.
			if(m_Rigidbody.position.y > (m_LastSafePos.y + 5.0f))
			{
				collider.enabled = true;
				if(m_Rigidbody.velocity.x < m_RunVelocity)
				{
					m_Rigidbody.AddForce(m_MoveDirection * m_RunVelocity);
				}
				
				velocity.y = 5.0f;
			}
			else
			{
				velocity.y = 20.0f;
			}
			
			m_Rigidbody.velocity = velocity;
		}
		else if (m_AirControlTimer <= 0.0f)
		{
			if(m_Rigidbody.velocity.x < m_RunVelocity)
			{
				m_Rigidbody.AddForce(m_MoveDirection * m_RunVelocity);
			}
		}
		
		if(m_WantsJump && m_CanJump && m_OnSurfaceTimer > 0)
		{
			Vector3 velocity = m_Rigidbody.velocity;
			if(m_OnSlideSurface)
			{
				// Vertical speed gains the jump value but never ends below it: falling at -3 with
				// 10 gives 10, and rising at 4 gives 14.
				velocity.y = Mathf.Max(velocity.y + m_InitialSlideJumpVelocity, m_InitialSlideJumpVelocity);
			}
			else
			{
				velocity.y = Mathf.Max(velocity.y + m_InitialJumpVelocity, m_InitialJumpVelocity);
			}
			
			m_Rigidbody.velocity = velocity;
			
			if(m_JumpSoundRef)
			{
				m_JumpSoundRef.SendMessage("OnPlaySound", SendMessageOptions.DontRequireReceiver);
			}
			
			m_CanJump = false;
			m_JumpTimer = 0.001f;
			// Zeroing the grace timer allows only one ground jump per contact.
			m_OnSurfaceTimer = 0.0f;
		}
		
		if(m_WantsJump)
		{
			if(m_WantsDoubleJump)
			{
				Vector3 velocity = m_Rigidbody.velocity;
				velocity.y = Mathf.Max(velocity.y + m_DoubleJumpVelocity, m_DoubleJumpVelocity);
				m_Rigidbody.velocity = velocity;
				// Moving the timer to at least 0.31 skips the sustain window and leaves the flip
				// window already open.
				m_JumpTimer = Mathf.Max(m_JumpTimer, 0.31f);

				if(m_JumpSoundRef)
				{
					m_JumpSoundRef.SendMessage("OnPlaySound", SendMessageOptions.DontRequireReceiver);
				}
				
				m_WantsDoubleJump = false;
				m_CanDoubleJump = false;
				m_CanJump = false;
				
				m_CanFlip = true;
			}
			
			// While the button is held, lift is added between 0.2 and 0.3 seconds into the jump.
			if(m_JumpTimer > 0.2f && m_JumpTimer <= 0.3f)
			{	
				if(m_OnSlideSurface)
				{
					m_Rigidbody.AddForce(Vector3.up * m_SlideJumpVelocity);
				}
				else
				{
					m_Rigidbody.AddForce(Vector3.up * m_JumpVelocity);
				}
			}
				
			// Each armed flip starts once. Only boosted flips score: 50, 100 and 250 for the first
			// three, then 1000 * count / 4, so the sixth flip gives 1500.
			if(m_JumpTimer > 0.1f && m_CanFlip)
			{	
				m_FlipTimer += Time.fixedDeltaTime;
				
				m_CanFlip = false;		
				
				if(m_BoostTimer > 0.0f)
				{	
					m_FlipCount++;
					
					float flipScore = 25.0f;
					if(m_FlipCount <= 1.0f)
					{
						flipScore = 50.0f;
					}
					else if(m_FlipCount <= 2.0f)
					{
						flipScore = 100.0f;
					}
					else if(m_FlipCount <= 3.0f)
					{
						flipScore = 250.0f;
					}
					else if(m_FlipCount >= 4.0f)
					{
						flipScore = 1000.0f * (m_FlipCount / 4.0f);
					}
					
					// Dividing by 5 here offsets the * 5 used when slide distance becomes score.
					m_SlideDistanceTravelled += flipScore / 5.0f;
					MessageManagerScript.SetStatEvent("FlipCount", flipScore);
					
					if(m_JumpSoundRef)
					{
						m_JumpSoundRef.SendMessage("OnPlaySound", SendMessageOptions.DontRequireReceiver);
					} 
				}
			}
		}
		
		if(m_JumpTimer > 0)
		{
			// Inside FixedUpdate, Time.deltaTime returns the fixed step length.
			m_JumpTimer = Mathf.Max(m_JumpTimer + Time.deltaTime, 0.0f);
		}	

		m_PrevPosition = transform.position;
	}
	
	void Update()
	{
		// SlideDistance is reported * 5, matching the score conversion.
		MessageManagerScript.SetStatEvent("Distance", m_TotalDistanceTravelled);
		MessageManagerScript.SetStatEvent("SlideDistance", m_SlideDistanceTravelled * 5.0f);
		
		if(m_FlipTimer > 0.0f)
		{
			// Once started, the flip timer only counts up; landings and flip ends reset it.
			m_FlipTimer = Mathf.Max(m_FlipTimer + Time.deltaTime, 0.0f);
		}
	
		if(m_AttackTimer > 0.0f)
		{
			m_AttackTimer = Mathf.Max(0.0f, m_AttackTimer - Time.deltaTime);
			
			if(m_AttackTimer <= 0.0f)
			{
				m_Rigidbody.useGravity = true;
			}
		}
		
		// Power-up timers are floored at zero, so the positive checks elsewhere mean active.
		m_BoostTimer = Mathf.Max(0.0f, m_BoostTimer - Time.deltaTime);
		m_MagnetTimer = Mathf.Max(0.0f, m_MagnetTimer - Time.deltaTime);
		m_CreditTimer = Mathf.Max(0.0f, m_CreditTimer - Time.deltaTime);
		
		m_SavingDeathTimer = Mathf.Max(0.0f, m_SavingDeathTimer - Time.deltaTime);
	
		m_CurrentDifficultyBoost = Mathf.Min(m_MaxDifficultyBoost, m_CurrentDifficultyBoost + m_DifficultyBoostRate * Time.deltaTime);
	}
}
