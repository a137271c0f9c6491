/*
 * Plays particle effects when the float preference named in m_PrefName changes, as broadcast by
 * MessageManagerScript. It subscribes in Awake and unsubscribes in OnDestroy, so a destroyed
 * object gets no further events.
 */
using UnityEngine;

public class PlayerPrefEffectScript : MonoBehaviour
{
    public string m_PrefName;

    public GameObject m_EffectRef;
    public GameObject m_LoopingEffectRef;

	// Use this for initialization
	void Awake ()
    {
        MessageManagerScript.PlayerPrefFloatChangedEventList += OnPlayerPrefFloatChanged;
	}

    void Start ()
	{
	    
	}

    void OnDestroy()
    {
        MessageManagerScript.PlayerPrefFloatChangedEventList -= OnPlayerPrefFloatChanged;
    }

    void OnPlayerPrefFloatChanged(string prefName, float val)
    {
        if (m_PrefName == prefName)
        {
            // Each value above 1 fires the one-shot effect again.
            if (m_EffectRef && val > 1.0f)
            {
                m_EffectRef.particleSystem.Play();
            }

            if (m_LoopingEffectRef)
            {
                if (val > 1.0f)
                {
                    if (!m_LoopingEffectRef.particleSystem.isPlaying)
                    {
                        m_LoopingEffectRef.particleSystem.Play();
                    }
                    // Emission is a tenth of the value, clamped to 1 through 10: 50 gives 5, 200
                    // gives 10, and 5 gives 1.
                    m_LoopingEffectRef.particleSystem.emissionRate = Mathf.Clamp(val * 0.1f, 1.0f, 10.0f);
                }
                else
                {
                    // A value of 1 or below stops the looping effect.
                    m_LoopingEffectRef.particleSystem.Stop();
                }
            }
        }
    }
}
