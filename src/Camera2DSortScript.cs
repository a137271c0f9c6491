using UnityEngine;

public class Camera2DSortScript : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		// Sort transparent objects by depth along the view axis.
		if (camera)
		{
			camera.transparencySortMode = TransparencySortMode.Orthographic;
		}
	}
}
