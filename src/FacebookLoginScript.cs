/*
 * Sets its init flag on the first OnActivate message; later activations change nothing.
 */
using UnityEngine;

public class FacebookLoginScript : MonoBehaviour
{
    private bool m_Init = false;
	void Start ()
	{
	    
	}
	
	void OnActivate()
	{
        if (m_Init == false)
        {
            m_Init = true;
        }
	}
}
