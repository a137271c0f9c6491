/*
 * Shows one quest's text from the StatQuestManager on a tk2d text mesh. The text refreshes when a
 * round ends, or, if m_SceneEndName is set, when that scene is entered. With m_UpdateSummary on,
 * each refresh checks the quest. A completed quest is swapped for a new one, and after a delay its
 * effect and sound play and Ride_MaxSlide is incremented. An unfinished quest only gets its static
 * effect highlighted after the delay. Delays grow with the quest index, so several summaries play
 * one after another.
 */
using UnityEngine;

public class StatQuestTextScript : MonoBehaviour
{
    private StatQuestManagerScript m_StatQuestMan;

    private tk2dTextMesh m_TextMesh;

    public int m_QuestIndex;

    public float m_InitialWaitTime;
    public float m_NewQuestTime = 2.5f;

    public string m_SceneEndName;

    // on update summary
    public GameObject m_StaticEffectRef;
    public GameObject m_CompleteEffectRef;
    public GameObject m_CompleteSoundRef;
    public bool m_UpdateSummary;

	// Use this for initialization
	void Awake ()
    {
        MessageManagerScript.RoundStartEventList += OnRoundStart;
        MessageManagerScript.RoundEndEventList += OnRoundEnd;
        //scene
        MessageManagerScript.SceneChangeEventList += OnSceneChange;
        // Both scene change events go to the same handler.
        MessageManagerScript.SceneChangeInstantEventList += OnSceneChange;
	}

    void Start ()
	{
        GameObject questMan = GameObject.FindGameObjectWithTag("StatQuestManager");
        if (questMan)
        {
            m_StatQuestMan = questMan.GetComponent<StatQuestManagerScript>();
        }

        m_TextMesh = GetComponent<tk2dTextMesh>();
        // Needs an object tagged StatQuestManager to exist by the time Start runs.
        m_TextMesh.text = m_StatQuestMan.GetQuestString(m_QuestIndex);
        m_TextMesh.Commit();
        if (m_StaticEffectRef && m_UpdateSummary)
        {
            m_StaticEffectRef.SetActive(false);
        }
	}
    void OnDestroy()
    {
        MessageManagerScript.RoundStartEventList -= OnRoundStart;
        MessageManagerScript.RoundEndEventList -= OnRoundEnd;
        //scene
        MessageManagerScript.SceneChangeEventList -= OnSceneChange;
        MessageManagerScript.SceneChangeInstantEventList -= OnSceneChange;
    }


    void OnSceneChange(string sceneName)
    {
        // With an empty m_SceneEndName, OnRoundEnd does the refresh instead.
        if (m_SceneEndName != string.Empty)
        {
            if (sceneName == m_SceneEndName)
            {
                UpdateQuestSummary();   
            }
        }
    }

    void OnRoundStart()
    {
        if (m_StaticEffectRef)
        {
            m_StaticEffectRef.SetActive(false);
        }
    }

    void OnRoundEnd()
    {
        // The refresh happens here only when no end scene is set, so it is not duplicated in
        // OnSceneChange.
        if (m_SceneEndName == string.Empty)
        {
            UpdateQuestSummary();   
        }

        if (m_UpdateSummary)
        {
            if (m_StaticEffectRef)
            {
                m_StaticEffectRef.SetActive(false); 
            }   
        }
    }

    void NewQuestSummary()
    {
        if (m_StaticEffectRef)
        {
            m_StaticEffectRef.SetActive(true);   
        
            m_StaticEffectRef.particleSystem.Play();
        }

        if (m_CompleteEffectRef)
        {
            m_CompleteEffectRef.particleSystem.Play();
        }

        if (m_CompleteSoundRef)
        {
            m_CompleteSoundRef.SendMessage("OnPlaySound", SendMessageOptions.DontRequireReceiver);
        }

        //so quest overview and dot color updates on new quest completion
        float maxSlide = EncryptedPlayerPrefs.GetFloat("Ride_MaxSlide", -1.0f) + 1.0f;
        EncryptedPlayerPrefs.SetFloat("Ride_MaxSlide", maxSlide);
        MessageManagerScript.PlayerPrefFloatChangedEvent("Ride_MaxSlide", maxSlide);

        // Refreshes again so the newly assigned quest's text is shown.
        UpdateQuestSummary();
    }

    void HilightQuestSummary()
    {
        if (m_StaticEffectRef)
        {
            m_StaticEffectRef.SetActive(true);   
        
            m_StaticEffectRef.particleSystem.Play();
        }        
    }

    void UpdateQuestSummary()
    {
        m_TextMesh.text = m_StatQuestMan.GetQuestString(m_QuestIndex);
        m_TextMesh.Commit();
        if (m_UpdateSummary)
        {
            if (m_StatQuestMan.GetQuestComplete(m_QuestIndex))
            {
                // The new quest is assigned at once; only its effects wait for the delay.
                m_StatQuestMan.SetNewQuest(m_QuestIndex);           
                // Delay example: a wait of 1 and a step of 2.5 give 1 + 2.5 × 3 = 8.5 seconds at
                // index 2, and 3.5 seconds at index 0.
                Invoke("NewQuestSummary", m_InitialWaitTime + m_NewQuestTime * (1.0f + m_QuestIndex));
            }            
            else
            {
                Invoke("HilightQuestSummary", m_InitialWaitTime + m_NewQuestTime * (1.0f + m_QuestIndex));
            }            
        }
    }
}
