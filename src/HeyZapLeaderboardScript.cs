using UnityEngine;

public class HeyZapLeaderboardScript : MonoBehaviour
{
    void Start()
    {

    }

    /// <summary>
    /// Opens the Heyzap leaderboards each time this object is activated.
    /// </summary>
    void OnActivate()
    {
        //hey might give us money
        HeyzapLib.showLeaderboards();
    }
}
