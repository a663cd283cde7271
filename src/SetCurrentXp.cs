/*
 * Shows the player's settled XP progress inside the current rank as an Image fill. On enable, the
 * fill is worked out from the stored score. After that, score changes are only checked for a rank
 * increase, which clears the fill 0.4 seconds later. That delay matches the tween length in
 * SetAdditionalXp. The fill is not otherwise updated while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCurrentXp : MonoBehaviour
{
    Image currentXpFillImage;
    int startRank;

    void Awake()
    {
        currentXpFillImage = GetComponent<Image>();
    }

    void OnEnable()
    {
        SetCurrentXpAsFillSprite();
        PlayerPackage.OnGameScoreChanged += HandleOnGameScoreChanged;
    }

    void OnDisable()
    {
        PlayerPackage.OnGameScoreChanged -= HandleOnGameScoreChanged;
    }

    void HandleOnGameScoreChanged(long newScore)
    {
        int newRank = GameState.Instance.GetRankForScore(newScore);
        
        if (startRank < newRank)
        {
            startRank = newRank;
            // The 0.4-second delay lets the additional-XP bar finish filling before this bar
            // empties.
            Invoke("ResetFillSpriteAfterLevelUp", 0.4f);
        }
    }

    void SetCurrentXpAsFillSprite()
    {
        long playerScore = GameState.Instance.Player.PlayerScore;

        long targetScoreForCurrentRank = GameState.Instance.GetTargetScoreForCurrentPlayerRank(playerScore);

        long targetScoreForNextRank = GameState.Instance.GetTargetScoreForNextPlayerRank(playerScore);

        startRank = GameState.Instance.GetRankForScore(playerScore);

        // For example, score 150 with thresholds 100 and 300 gives 0.25; the clamp keeps
        // out-of-band scores within 0 to 1.
        currentXpFillImage.fillAmount = Mathf.Clamp((float)(playerScore - targetScoreForCurrentRank) / (targetScoreForNextRank - targetScoreForCurrentRank), 0, 1);
    }

    void ResetFillSpriteAfterLevelUp()
    {
        currentXpFillImage.fillAmount = 0;
    }
}
