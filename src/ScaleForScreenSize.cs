/*
 * Scales this object by screen aspect ratio, in edit mode too, and recomputes when the screen
 * width changes. A width-to-height ratio of 1.7 or more gives 1.3 (1920x1080 is 1.78). From 1.5 up
 * to 1.7 gives 1.2 (960x640). Anything lower gives 1.0 (1024x768 is 1.33).
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleForScreenSize : MonoBehaviour
{
    private float screenWidth;
    private float screenHeight;

    private float normalScale = 1f;
    private float middleScale = 1.2f;
    private float bigScale = 1.3f;

    private float screenSizeLimit = 1.7f;
    private float screenRatioIphone4 = 1.5f;	

    void Start ()
	{
        SetScale();
	}
	

	void Update ()
	{
		if (screenWidth != Screen.width) 
		{
			SetScale();
		}
	}

	private void SetScale()
	{
		screenWidth = Screen.width;
		screenHeight = Screen.height;
		float screenRatio = screenWidth / screenHeight;
		if (screenRatio >= screenSizeLimit) 
		{
			gameObject.transform.localScale = new Vector3(bigScale, bigScale, bigScale);
		} 
        else if (screenRatio < screenSizeLimit && screenRatio >= screenRatioIphone4)
        {
            gameObject.transform.localScale = new Vector3(middleScale, middleScale, middleScale);
        }
		else 
		{
            gameObject.transform.localScale = new Vector3(normalScale, normalScale, normalScale);
		}
	}
}
