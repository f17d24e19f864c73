/*
 * Keeps the attached camera's orthographic size at half the screen height, so one world unit spans
 * one screen pixel, and rechecks this every frame.
 */
using UnityEngine;

public class PixelPerfectCamera : MonoBehaviour
{
	private int lastSize = 0;

	// Use this for initialization
	void Start ()
	{
		checkScreenSize();
	}
	
	void Update()
	{
		checkScreenSize();
	}

	void checkScreenSize()
	{
		if (Screen.height != lastSize)
		{
			lastSize = Screen.height;
			// Uses integer division, so a 1081-pixel-tall screen gives 540.
			GetComponent<Camera>().orthographicSize = Screen.height / 2;
			Debug.Log("Changed ortho to " + GetComponent<Camera>().orthographicSize);
		}
	}
}
