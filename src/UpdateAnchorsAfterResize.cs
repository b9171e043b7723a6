/*
 * Tracks the screen size. On any width or height change it records the new size and broadcasts
 * UpdateAnchors to this object and its children, requiring a receiver.
 */
using UnityEngine;

public class UpdateAnchorsAfterResize : MonoBehaviour
{
    private int ScreenWidth;
    private int ScreenHeight;

	private void Start()
	{
        SetScreenSize();
	}
	
	private void Update()
	{
        if ((ScreenWidth != Screen.width) || (ScreenHeight != Screen.height))
        {
            SetScreenSize();
            gameObject.BroadcastMessage("UpdateAnchors", SendMessageOptions.RequireReceiver);
        }
	}

    private void SetScreenSize()
    {
        ScreenWidth = Screen.width;
        ScreenHeight = Screen.height;
    }
}
