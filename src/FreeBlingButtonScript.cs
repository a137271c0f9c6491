/*
 * Receives Start and OnActivate messages, but both handlers do nothing.
 */
using UnityEngine;

public class FreeBlingButtonScript : MonoBehaviour
{
    void Start()
    {

    }

    void OnActivate ()
	{
	}
}
