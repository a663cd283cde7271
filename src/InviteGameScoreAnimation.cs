/*
 * Plays a one-shot reward pop-up for a score gain and credits that score to the player once per
 * InitScoreAnimation. InitScoreAnimation stores the amount and schedules StartScoreAnimation one
 * second later. StartScoreAnimation resets the view and starts iTween tweens: first a shrink and a
 * tint toward goldColor, then, after a pause, a slide to the right with a fade. The slide's
 * completion calls AddGameScore, which adds the points, stops the tweens and deactivates the
 * object. The getCurrentTargetScore flag lets OnDisable credit the points if the object is
 * switched off before the slide ends, without crediting them twice.
 */
using UnityEngine;
using UnityEngine.UI;

public class InviteGameScoreAnimation : MonoBehaviour
{
    [SerializeField]
    private Image gameScoreImage;

    [SerializeField]
    private Text gameScoreText;

    [SerializeField]
    private Text gameScoreTypeText;

    [SerializeField]
    private GameObject gameScoreFx;

    private RectTransform rectTransform;

    private Vector3 spawnPosition;

    private long targetScore;

    private GameState.EarnPointsType targetEarnPointsType;

    private bool playScoreAnimation;

    /// <summary>
    /// Cleared by each InitScoreAnimation and set once targetScore has been passed to the player.
    /// AddGameScore and OnDisable both check it, so one init credits the points at most once.
    /// </summary>
    private bool getCurrentTargetScore;

    private Color goldColor = new Color(1f, 0.6745098f, 0f, 1f);

    private Color whiteInvisibleColor = new Color(1f, 1f, 1f, 0f);

    private Color whiteColor = Color.white;

    /// <summary>
    /// Durations in seconds. The first phase runs 0.35 s and the slide 0.4 s. The slide and the
    /// fades start 1.2 s after PlayScoreAnimation is called.
    /// </summary>
    private float firstAnimationTime = 0.35f;

    private float secondAnimationTime = 0.4f;

    private float waitingTime = 1.2f;

    public void InitScoreAnimation(long score, GameState.EarnPointsType earnPointsType)
    {
        targetScore = score;
        targetEarnPointsType = earnPointsType;
        getCurrentTargetScore = false;
        // StopScoreAnimation and OnEnable cancel this pending call by its name string, so the
        // string must match the method name.
        Invoke("StartScoreAnimation", 1f);
    }

    public void StopScoreAnimation()
    {
        CancelInvoke("StartScoreAnimation");
        StopAnimation();
        SetScoreImageAlpha(whiteInvisibleColor);
        SetScoreAlpha(whiteInvisibleColor);
        SetScoreTypeAlpha(whiteInvisibleColor);
    }

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        // Captured once, so every run starts from the original anchored position and slides
        // relative to it.
        spawnPosition = rectTransform.anchoredPosition;
    }

    private void OnEnable()
    {
        CancelInvoke("StartScoreAnimation");
        StopAnimation();
    }

    private void OnDisable()
    {
        // If the object is deactivated before the slide's oncomplete fires, the pending points are
        // still credited here.
        if (!getCurrentTargetScore)
        {
            AddGameScore();
        }
    }

    private void StartScoreAnimation()
    {
        SetScoreImageAlpha(whiteColor);
        SetScoreAlpha(whiteColor);
        SetScoreTypeAlpha(whiteColor);
        ResetTransform();
        gameScoreText.text = "+" + targetScore.ToString("D");
        playScoreAnimation = true;
        PlayScoreAnimation();
    }

    private void PlayScoreAnimation()
    {
        if (playScoreAnimation)
        {
            // ResetTransform has just set the scale to 7, so this tween shrinks the object to 1.2
            // over firstAnimationTime. StopScaling then stops tweens on this object only; the
            // colour tweens run on the score text's object and are not stopped.
            iTween.ScaleTo(base.gameObject, iTween.Hash("scale", Vector3.one * 1.2f, "easytype", iTween.EaseType.linear, "time", firstAnimationTime, "oncomplete", "StopScaling", "oncompletetarget", base.gameObject));
            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("from", gameScoreImage.color, "to", goldColor, "easytype", iTween.EaseType.easeOutSine, "time", firstAnimationTime, "onupdate", "SetScoreImageAlpha", "onupdatetarget", base.gameObject));
            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("from", gameScoreText.color, "to", goldColor, "easytype", iTween.EaseType.easeOutSine, "time", firstAnimationTime, "onupdate", "SetScoreAlpha", "onupdatetarget", base.gameObject));
            SoundController.Instance.PlaySound(SoundController.SoundType.GameScore, Vector3.zero);
            gameScoreFx.SetActive(true);
        }
        if (playScoreAnimation)
        {
            // The slide waits waitingTime and moves right by half the screen width minus 120. For
            // example, on a 1080-pixel-wide screen it goes from x to x + 420. Its completion calls
            // AddGameScore.
            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("delay", waitingTime, "from", spawnPosition.x, "to", spawnPosition.x + (Screen.width / 2f - 120f), "easytype", iTween.EaseType.easeInBack, "time", secondAnimationTime, "onupdate", "SetPosition", "onupdatetarget", base.gameObject, "oncomplete", "AddGameScore", "oncompletetarget", base.gameObject));
            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("delay", waitingTime, "from", goldColor, "to", whiteInvisibleColor, "easytype", iTween.EaseType.easeOutSine, "time", 0.3f, "onupdate", "SetScoreImageAlpha", "onupdatetarget", base.gameObject));
            iTween.ValueTo(gameScoreText.gameObject, iTween.Hash("delay", waitingTime, "from", goldColor, "to", whiteInvisibleColor, "easytype", iTween.EaseType.easeOutSine, "time", 0.3f, "onupdate", "SetScoreAlpha", "onupdatetarget", base.gameObject));
        }
    }

    private void AddGameScore()
    {
        if (!getCurrentTargetScore)
        {
            getCurrentTargetScore = true;
            GameState.Instance.Player.AddGameScorePoints(targetScore);
            StopAnimation();
            DeactivateGameObject();
        }
    }

    private void StopScaling()
    {
        iTween.Stop(base.gameObject);
    }

    private void SetPosition(float xPos)
    {
        Vector2 anchoredPosition = rectTransform.anchoredPosition;
        anchoredPosition.x = xPos;
        rectTransform.anchoredPosition = anchoredPosition;
    }

    private void SetScoreImageAlpha(Color color)
    {
        gameScoreImage.color = color;
    }

    private void SetScoreAlpha(Color color)
    {
        gameScoreText.color = color;
    }

    private void SetScoreTypeAlpha(Color color)
    {
        gameScoreTypeText.color = color;
    }

    private void StopAnimation()
    {
        playScoreAnimation = false;
        // Stops tweens on each object that can host them: the score text, the type text and this
        // object.
        iTween.Stop(gameScoreText.gameObject);
        iTween.Stop(gameScoreTypeText.gameObject);
        iTween.Stop(base.gameObject);
        gameScoreFx.SetActive(false);
    }

    private void DeactivateGameObject()
    {
        base.gameObject.SetActive(false);
    }

    private void ResetTransform()
    {
        rectTransform.localScale = Vector3.one * 7f;
        rectTransform.anchoredPosition = spawnPosition;
    }
}
