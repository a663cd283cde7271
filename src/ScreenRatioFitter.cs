/*
 * Picks the CanvasScaler reference resolution on Awake from the screen's width-to-height ratio.
 */
using UnityEngine;
using UnityEngine.UI;


public class ScreenRatioFitter : MonoBehaviour
{
	void Awake ()
	{
		CanvasScaler canvasScaler = GetComponent<CanvasScaler> ();
		
		// For example, 960x640 gives exactly 1.5 and takes the 800x600 branch, while 1920x1080
		// gives 1.78 and gets 800x480.
		if ((float)Screen.width / Screen.height <= 1.5f) {
			// 4:3 (iPad or iPhone 4)
			canvasScaler.referenceResolution = new Vector2 (800, 600);
		} else {
			// 16:9 (iPhone 5 or bigger)
			canvasScaler.referenceResolution = new Vector2 (800, 480);
		}
	}
}
