using UnityEngine;

public class TutorialIntroScript : MonoBehaviour
{
    // Use this for initialization
    void Start ()
	{
	    
	}
	
    void OnEnable()
    {
        int index = PlayerPrefs.GetInt("Ride_Tutorial", 0);   
        // The intro shows on the first five enables. From the sixth on, it destroys itself.
        if (index < 5)
        {
            PlayerPrefs.SetInt("Ride_Tutorial", index + 1);   
        }
        else
        {
            Destroy(gameObject);
        }
    }

	// Update is called once per frame
	void Update () {
	    
	}
}
