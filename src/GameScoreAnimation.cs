/*
 * Shows a "+score" popup with a localized type label. It starts large and shrinks while tinting
 * gold, plays a sound and an effect, and after a pause rises and fades to transparent.
 * InitScoreAnimation stops anything running, stores the values and defers the start by Invoke.
 * StopScoreAnimation stops everything and hides the objects. iTween calls the callbacks by method
 * name, so renaming them silently breaks the animation.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class GameScoreAnimation : MonoBehaviour 
{
	#region UnityInspektorFields

	[SerializeField]
	Image gameScoreImage;

	[SerializeField]
	Text gameScoreText;

	[SerializeField]
	Text gameScoreTypeText;

	[SerializeField]
	GameObject gameScoreFx;
	#endregion

	#region CustomFields

	const float firstAnimationTime = 0.3f;

	const float secondAnimationTime = 0.4f;

	const float waitingTime = 1.2f;

	bool playScoreAnimation;

	Color goldColor = new Color(1f, 0.6745098f, 0f, 1f);

	Color whiteInvisibleColor = new Color(1f, 1f, 1f, 0f);

	Color whiteColor = Color.white;

	RectTransform rectTransform;

	Vector3 spawnPosition;

	long targetScore;

	string targetScoreType;


	#endregion

	#region BasicCalls

	public void InitScoreAnimation(long score, string scoreType)
	{
		// Cancelling first means rapid repeated calls give a single start that uses the latest
		// values.
		CancelInvoke("StartScoreAnimation");

		StopAnimation();

		targetScore = score;

		targetScoreType = scoreType;

		Invoke("StartScoreAnimation", 0.01f);
    }

	public void StopScoreAnimation()
	{
		CancelInvoke("StartScoreAnimation");
        
		StopAnimation();

        SetAlphaToScoreAnimationObjects(whiteInvisibleColor);
    }
    #endregion

    #region CustomMethods

    void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		
		spawnPosition = rectTransform.anchoredPosition;

		// The rest position is raised 20 units once here, and every run starts there and rises to
		// 30 above it.
		spawnPosition.y += 20;

		rectTransform.anchoredPosition = spawnPosition;
	}

	void StartScoreAnimation()
	{		
		SetAlphaToScoreAnimationObjects(whiteColor);

		ResetTransform();

		// "D" prints plain digits, so 150 gives "+150".
		gameScoreText.text = "+" + targetScore.ToString("D");

		gameScoreTypeText.text = ScriptLocalization.Get("ScoreType." + targetScoreType);

		playScoreAnimation = true;

		PlayScoreAnimation();
	}

    void PlayScoreAnimation()
    {
        // Both blocks test the same flag, which StartScoreAnimation sets just before calling, so
        // both run on each start.
        if (playScoreAnimation)
        {           

            // Scales from 2.5 (set by ResetTransform) down to 1.1 over 0.3 s. StopScaling then
            // stops only the tweens on this root object.
            iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * 1.1f, "easetype", iTween.EaseType.linear, "time", firstAnimationTime, "oncomplete", "StopScaling", "oncompletetarget", gameObject));

            // Tweens from the image's current color (white right after start) to gold. Each step
            // passes the color to SetAlphaToScoreAnimationObjects.
            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("from", gameScoreImage.color, "to", goldColor, "easetype", iTween.EaseType.easeOutSine, "time", firstAnimationTime, "onupdate", "SetAlphaToScoreAnimationObjects", "onupdatetarget", gameObject));

            SoundController.Instance.PlaySound(SoundController.SoundType.GameScore);

            gameScoreFx.SetActive(true);
        }

        if (playScoreAnimation)
        {
            // These run from 1.2 s to 1.6 s after start. They live on the text objects, so
            // StopScaling's stop on the root does not cancel them.
            iTween.ValueTo(gameScoreTypeText.gameObject, iTween.Hash("delay", waitingTime, "from", spawnPosition.y, "to", spawnPosition.y + 30, "easetype", iTween.EaseType.easeOutSine, "time", secondAnimationTime, "onupdate", "SetPosition", "onupdatetarget", gameObject));

            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("delay", waitingTime, "from", goldColor, "to", whiteInvisibleColor, "easetype", iTween.EaseType.easeOutSine, "time", secondAnimationTime, "onupdate", "SetAlphaToScoreAnimationObjects", "onupdatetarget", gameObject));
        }		
	}	

	void StopScaling()
	{
		iTween.Stop(gameObject);
	}	

	void SetPosition(float yPos)
	{
		Vector3 anchoredPosition = rectTransform.anchoredPosition;
		anchoredPosition.y = yPos;
		rectTransform.anchoredPosition = anchoredPosition;
	}

	void SetAlphaToScoreAnimationObjects(Color color)
	{
		gameScoreImage.color = color;
		gameScoreText.color = color;
		gameScoreTypeText.color = color;
	}

	void StopAnimation()
	{
		playScoreAnimation = false;
		// Stops tweens on all three objects, because the tweens are spread across them.
		iTween.Stop(gameScoreText.gameObject);
		iTween.Stop(gameScoreTypeText.gameObject);
		iTween.Stop(gameObject);
		gameScoreFx.SetActive(false);
	}

	void ResetTransform()
	{
        // The 2.5 start scale is what the first tween shrinks down to 1.1.
        rectTransform.localScale = Vector3.one * 2.5f;
        rectTransform.anchoredPosition = spawnPosition;
	}
	#endregion
}
