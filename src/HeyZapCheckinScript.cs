/*
 * On activation, posts a check-in message through HeyzapLib. When m_ShowLastScoreString is set,
 * the default text is replaced by one built from the StatManager's Score and Distance stats.
 */
using UnityEngine;

public class HeyZapCheckinScript : MonoBehaviour
{
    public bool m_ShowLastScoreString;

    void Start()
    {

    }

    void OnActivate()
    {
        //hey might give us money
        string shareString = "I just checked into Foxy's Ride! Come check it out!";
        // The default text stays if the flag is off or no object tagged StatManager exists.
        if (m_ShowLastScoreString)
        {
            GameObject statManagerRef = GameObject.FindGameObjectWithTag("StatManager");
            if (statManagerRef)
            {
                StatManagerScript sms = statManagerRef.GetComponent<StatManagerScript>();
                // Stats are rounded to whole numbers, so 12.6 becomes 13.
                int totalScore = Mathf.RoundToInt(sms.GetStat("Score"));
                int distSlid = Mathf.RoundToInt(sms.GetStat("Distance"));
                shareString = "I just scored " + totalScore + " points in " + distSlid + " meters in Foxy's Ride!";
            }
        }
        if (shareString != string.Empty)
        {
            HeyzapLib.checkin(shareString);
        }
    }
}
