/*
 * Shows the player's rank as decimal text, set from the stored score on enable and refreshed on
 * every score change.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerLevel : MonoBehaviour
{
    [SerializeField]
    Text playerLevelText;

    void OnEnable()
    {
        HandleOnGameScoreChanged(GameState.Instance.Player.PlayerScore);
        PlayerPackage.OnGameScoreChanged += HandleOnGameScoreChanged;
    }

    void OnDisable()
    {
        PlayerPackage.OnGameScoreChanged -= HandleOnGameScoreChanged;
    }

    void HandleOnGameScoreChanged(long score)
    {
        playerLevelText.text = GameState.Instance.GetRankForScore(score).ToString("D");
    }
}
