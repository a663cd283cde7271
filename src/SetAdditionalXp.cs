/*
 * Animates an Image fill that shows how far the player's score has moved from the current rank's
 * threshold toward the next one. On enable, the fill snaps to the stored player score and the
 * component subscribes to score changes. Each change works out a new target fraction. If the rank
 * went up, the target becomes a full bar and a level-up flag is set. A coroutine is restarted by
 * name on each change: it tweens the fill with iTween for 0.4 seconds, then either empties it
 * after a level-up (possibly showing the energy animation object) or sets the exact target. Rank,
 * threshold, target and flag are fields shared between the handler and the coroutine.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SetAdditionalXp : MonoBehaviour
{
    [SerializeField]
    GameObject animationEnergyGameObject;

    Image addtionalXpFillImage;
    const float tweenAnimationTime = 0.4f;
    float tweenAnimationTarget;
    long targetScoreForCurrentRank;
    int startRank;
    bool reachedLevelUp;

    void Awake()
    {
        addtionalXpFillImage = GetComponent<Image>();
    }

    void OnEnable()
    {
        // Stopped by name, so an already running instance of this coroutine stops.
        StopCoroutine("StartAdditionalXpFillAnimation");

        SetInitFillAmount();

        PlayerPackage.OnGameScoreChanged += HandleOnGameScoreChanged;
    }   

    void OnDisable()
    {
        PlayerPackage.OnGameScoreChanged -= HandleOnGameScoreChanged;
        animationEnergyGameObject.SetActive(false);
    }

    void HandleOnGameScoreChanged(long newScore)
    {
        StopCoroutine("StartAdditionalXpFillAnimation");

        long newTargetScore = GameState.Instance.GetTargetScoreForNextPlayerRank(newScore);

        // The fraction is taken within the band of the previous threshold, e.g. score 150, current
        // threshold 100 and next threshold 300 give 50 / 200 = 0.25.
        tweenAnimationTarget = (float)(newScore - targetScoreForCurrentRank) / (newTargetScore - targetScoreForCurrentRank);

        int newRank = GameState.Instance.GetRankForScore(newScore);
    
        if (startRank < newRank)
        {
            tweenAnimationTarget = 1;
            reachedLevelUp = true; 
            // After a rank-up the threshold moves to the new rank, so the next score change
            // measures progress in the new band.
            targetScoreForCurrentRank = GameState.Instance.GetTargetScoreForCurrentPlayerRank(newScore);
            startRank = newRank;
        }
        else
        {
            reachedLevelUp = false;
        }

        // Coroutines cannot start on an inactive object; the fields above are still updated.
        if (!gameObject.activeInHierarchy)
            return;
        
        StartCoroutine("StartAdditionalXpFillAnimation");
    }

    IEnumerator StartAdditionalXpFillAnimation()
    {
        iTween.Stop(gameObject);
        // The new tween is only added after the end of the frame in which earlier tweens on this
        // object were stopped.
        yield return new WaitForEndOfFrame();

        // The tween starts from the current fill, so one cut short by a new score change continues
        // from where it stopped.
        iTween.ValueTo(gameObject, iTween.Hash("from", addtionalXpFillImage.fillAmount, "to", tweenAnimationTarget,
            "time", tweenAnimationTime, "onupdate", "SetAdditionXpFillAmount", "onupdatetarget", gameObject));
        
        yield return new WaitForSeconds(tweenAnimationTime);

        // The tween has had its full duration by now, so stopping it and then setting the fill
        // directly gives an exact final value.
        iTween.Stop(gameObject);

        if (reachedLevelUp)
        {
            addtionalXpFillImage.fillAmount = 0;

            // The energy animation only appears for players without the pro version who still need
            // energy; OnDisable hides it again.
            if (!IAPController.Instance.PlayerHasProVersion && EnergyController.Instance.HasToRecoverEnergy())
            {
                animationEnergyGameObject.SetActive(true);
            }
            
            reachedLevelUp = false;
        }
        else
        {
            addtionalXpFillImage.fillAmount = tweenAnimationTarget;
        }
    }

    void SetInitFillAmount()
    {
        long playerScore = GameState.Instance.Player.PlayerScore;
        
        targetScoreForCurrentRank = GameState.Instance.GetTargetScoreForCurrentPlayerRank(playerScore);

        long targetScoreForNextRank = GameState.Instance.GetTargetScoreForNextPlayerRank(playerScore);

        startRank = GameState.Instance.GetRankForScore(playerScore);

        SetAdditionXpFillAmount((float)(playerScore - targetScoreForCurrentRank) / (targetScoreForNextRank - targetScoreForCurrentRank));
    }

    void SetAdditionXpFillAmount(float fillAmount)
    {
        addtionalXpFillImage.fillAmount = Mathf.Clamp(fillAmount, 0, 1);
    }
}
