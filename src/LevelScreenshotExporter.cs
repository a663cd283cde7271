/*
 * Captures one screenshot per level over a range, on an object kept alive across scene loads.
 * Starting hides the UI and either loads the play room scene or loads the first level directly.
 * For each level, ExportLevelScreenshot asks LevelController to load it, and after 2 s LevelLoaded
 * waits TimeToWaitAfterLoad more seconds before capturing, then chains to the next level until
 * StopScreenShotsAtLevel. IsExportingScreenshots is checked at each step, so stopping ends the
 * chain.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;

public class LevelScreenshotExporter : MonoBehaviour
{
	public int ScaleFactor = 1;
	public int StartScreenShotsWithLevel = 1;
	public int StopScreenShotsAtLevel = 238;
	public int TimeToWaitAfterLoad = 4;

	private int screenshotNumber;
	private GameObject ui;
	private string currentLevelName;
	private int currentLevel = 1;

	public bool IsExportingScreenshots
	{
		get;
		private set;
	}

	void Awake()
	{
		DontDestroyOnLoad(base.gameObject);
	}

	public void StartExportLevelScreenshots()
	{
		Debug.LogWarning("Starting taking screenshots of level " + StartScreenShotsWithLevel + " to " + StopScreenShotsAtLevel);

		Screen.fullScreen = true;
		
		IsExportingScreenshots = true;

		currentLevel = StartScreenShotsWithLevel;
		screenshotNumber = 0;
		// Level numbers start at 1, so lower start values are raised to 1.
		if(currentLevel < 1)
		{
			currentLevel = 1;
		}

		SetUi(false);

		if (!Application.loadedLevelName.Equals("PlayRoom_scene"))
		{
			Application.LoadLevel("PlayRoom_scene");
		}
		else
		{
			ExportLevelScreenshot(currentLevel);
		}
	}

	public void StopExportLevelScreenshots()
	{
		// Counts both ends of the range: levels 1 to 238 give 238 shots.
		int shots = StopScreenShotsAtLevel - StartScreenShotsWithLevel + 1;
		Debug.LogWarning("Stopped taking screenshots! Took screenshots of " + Mathf.Clamp(screenshotNumber, 0, shots) + "/" + shots + " levels");
		IsExportingScreenshots = false;

		SetUi(true);
	}

	private void SetUi(bool on)
	{
		if (ui == null)
		{
			var uiCamera = GameObject.FindGameObjectWithTag("UICamera");
			if (uiCamera)
			{
				// The UI root is the parent of the camera tagged UICamera; it is cached so later
				// calls can reactivate it.
				this.ui = uiCamera.transform.parent.gameObject;
			}
		}

		if (this.ui != null)
		{
			this.ui.SetActive(on);
		}
	}

	void ExportLevelScreenshot(int levelNumber)
	{
		// The level shown until now and the next level are both passed, and only then is
		// currentLevel advanced.
		LevelController.Instance.LoadLevelForScreenshot(currentLevel, levelNumber);
		currentLevel = levelNumber;
		
		Invoke("LevelLoaded", 2.0f);
	}
	
	public void LevelLoaded()
	{
		if (!IsExportingScreenshots)
		{
			return;
		}

		StartCoroutine(WaitToTakeShot(TimeToWaitAfterLoad));
	}
	
	IEnumerator WaitToTakeShot(int seconds)
	{
		yield return new WaitForSeconds(seconds);

		if (!IsExportingScreenshots)
		{
			yield break;
		}

		screenshotNumber++;

		// Names files with the level padded to three digits, such as Level_007.png; ScaleFactor
		// multiplies the captured resolution.
		Application.CaptureScreenshot("Level_" + currentLevel.ToString("D3") + ".png", ScaleFactor);
		
		yield return new WaitForSeconds(0.5f);
		
		DebugController.Log("Took Screenshot of Level " + currentLevel.ToString("D3") + ", Screenshot (" + screenshotNumber + "/" +  (StopScreenShotsAtLevel - StartScreenShotsWithLevel + 1) +  ")");

		if (IsExportingScreenshots)
		{
			if(currentLevel + 1 <= StopScreenShotsAtLevel)
			{
				ExportLevelScreenshot(currentLevel + 1);
			}
			else
			{
				StopExportLevelScreenshots();
			}
		}
	}
}
