/*
 * Counts the score label up to each new score over 0.4 seconds. It tweens the difference from the
 * displayed value, and SetScoreText adds that back onto the start value. On the result and
 * overview screens it also punches the label's scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class SetPlayerScore : MonoBehaviour
{
    [SerializeField]
    Text playerGoldenShotsText;

    long fromValue;
    int toValue;

    void OnEnable()
    {
        playerGoldenShotsText.text = GameState.Instance.Player.PlayerScore.ToString("D");
        PlayerPackage.OnGameScoreChanged += HandleOnGameScoreChanged;
    }
 
    void OnDisable()
    {
        PlayerPackage.OnGameScoreChanged -= HandleOnGameScoreChanged;
    }

    void HandleOnGameScoreChanged(long score)
    {
        iTween.Stop(gameObject);

        // Scale is reset because the stop may have cut off a punch partway through.
        transform.localScale = Vector3.one;
        // The starting value is read from the label itself, so an interrupted count continues from
        // the number last shown.
        fromValue = Int64.Parse(playerGoldenShotsText.text);
        // For example, label 1200 and new score 1500 give a tween from 0 to 300, shown as 1200 to
        // 1500.
        toValue = (int)(score - fromValue);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 0,
            "to", toValue,
            "time", 0.4f,
            "onupdate", "SetScoreText",
            "onupdatetarget", gameObject));

        if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.Result || GameState.Instance.CurrentGameScreen == GameState.GameScreen.OverView)
        {
            iTween.PunchScale(gameObject, iTween.Hash(
            "amount", Vector3.one * 1.2f,
            "time", 0.5f));
        }
    }

    void SetScoreText(int interpolate)
    {
        long score = fromValue + interpolate;
        playerGoldenShotsText.text = score.ToString("D");
    }
       
}
