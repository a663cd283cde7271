/*
 * Slides a panel in from the left showing how many ranks the player still needs for the Valnenex
 * reward. It holds the panel in view for a few seconds, slides it back out and then deactivates
 * itself. The panel only shows when a player exists and their rank is below the required one.
 * iTween drives the x position through SetPosition, isAnimateIn and isAnimateOut keep each slide
 * from starting twice, and leaving the main menu hides the panel at once.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ValnenexGameScorePopup : MonoBehaviour
{
	[SerializeField]
	private Text scoreLeftTitleText;

	[SerializeField]
	private Text scoresText;

	[SerializeField]
	private Text valnenexCreditsText;
	
	private RectTransform rectTransform;
	private bool isAnimateIn;
    private bool isAnimateOut;

    /// <summary>
    /// Slide duration in seconds for both directions. waitingTime counts from the start of the
    /// slide-in, so the panel rests fully in view for about 2.6 s.
    /// </summary>
    private float animationTime = 0.4f;
    private float waitingTime = 3f;

    
    private void Awake()
    {
        this.rectTransform = this.GetComponent<RectTransform>();
    }

    private void OnEnable()
	{
        if (GameState.Instance.Player == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
        
        // Stops anything left from an earlier showing, such as coroutines, a pending slide-out or
        // tweens, since the panel can be re-enabled mid-animation.
        StopAllCoroutines();
        this.CancelInvoke("StartAnimateOut");
        iTween.Stop(this.gameObject);

        int requiredScore = ServerCommunicationController.Instance.GetValnenexRewardRequirements();
        int requiredRank = GameState.Instance.GetRankForScore(requiredScore);

        int currentRank = GameState.Instance.GetRankForScore(GameState.Instance.Player.PlayerScore);

        // The requirement is a score converted to a rank. If the player already has that rank, the
        // panel is parked off-screen and stays inactive.
        if (currentRank >= requiredRank)
        {
            this.HidePanel();
            this.gameObject.SetActive(false);
            return;
        }

        long rankLeft = 0;
        int moreCredits = ServerCommunicationController.Instance.GetValnenexRewardCredits();
        // For example, required rank 10 and current rank 7 show 3 ranks left and the text 7 / 10.
        rankLeft = requiredRank - currentRank;
        string leftRanksTemplate = ScriptLocalization.Get("ValnenexReward.LeftRanks");
        this.scoreLeftTitleText.text = leftRanksTemplate.Replace("[LOVOORANKS]", rankLeft.ToString());
        this.scoresText.text = currentRank + " / " + requiredRank;
        this.valnenexCreditsText.text = moreCredits + " Credits";

        this.isAnimateIn = false;
        this.isAnimateOut = false;
        // Subscribed only after the early returns. OnDisable still removes it, and removing a
        // handler that was never added does nothing.
        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
        
        // Started by name because StartAnimateOut and AnimateOut stop it with
        // StopCoroutine(string), which only works on coroutines started by name.
        this.StartCoroutine("AnimateIn");
	}

    private void OnDisable()
    {
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
    }

    /// <summary>
    /// Any screen other than the main menu hides the panel immediately instead of sliding it out.
    /// </summary>
    private void HandleOnGameScreenChanged(GameState.GameScreen gameScreen)
    {
        if (gameScreen != GameState.GameScreen.MainMenu)
        {
            this.StopAllCoroutines();
            this.StartCoroutine(this.AnimateOutInstantly());
        }
    }
    
	/// <summary>
	/// Parks the panel at x = -300 and waits half a second. It then tweens x to -10 over
	/// animationTime and schedules the slide-out.
	/// </summary>
	private IEnumerator AnimateIn()
	{
        if (this.isAnimateIn)
        {
            yield break;
        }
        
		isAnimateIn = true;
        isAnimateOut = false;

        iTween.Stop(this.gameObject);
        yield return new WaitForSeconds(0.01f);

		this.HidePanel();
		
		yield return new WaitForSeconds(0.5f);

		iTween.ValueTo(
            this.gameObject,
            iTween.Hash(
                "from", this.rectTransform.anchoredPosition.x,
                "to", -10.0f,
                "time", this.animationTime,
                "onupdate", "SetPosition",
                "onupdatetarget", this.gameObject));


        this.Invoke("StartAnimateOut", this.waitingTime);
	}

    private void StartAnimateOut()
    {
        this.StopCoroutine("AnimateIn");
        this.StartCoroutine(this.AnimateOut());
    }
    
    /// <summary>
    /// Tweens x back to -300, then after animationTime stops the tween and deactivates the panel,
    /// which also drops the screen-change handler.
    /// </summary>
    private IEnumerator AnimateOut()
    {
        if (this.isAnimateOut)
        {
            yield break;
        }
        
        isAnimateIn = false;
        isAnimateOut = true;

        this.StopCoroutine("AnimateIn");
        iTween.Stop(this.gameObject);
        yield return new WaitForSeconds(0.01f);

        iTween.ValueTo(
            this.gameObject,
            iTween.Hash(
                "from", this.rectTransform.anchoredPosition.x,
                "to", -300.0f,
                "time", this.animationTime,
                "onupdate", "SetPosition",
                "onupdatetarget", this.gameObject));
        
        yield return new WaitForSeconds(this.animationTime);
        iTween.Stop(this.gameObject);
        isAnimateOut = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Callback target for iTween's onupdate. Only x changes; y keeps its anchored value.
    /// </summary>
    private void SetPosition(float xPos)
    {
        Vector2 pos = this.rectTransform.anchoredPosition;
        pos.x = xPos;
        this.rectTransform.anchoredPosition = pos;
    }

    /// <summary>
    /// Cancels the scheduled slide-out and jumps straight to the hidden position without a tween.
    /// </summary>
    private IEnumerator AnimateOutInstantly()
    {
        this.CancelInvoke("StartAnimateOut");
        isAnimateOut = true;
        iTween.Stop(this.gameObject);
        yield return new WaitForSeconds(0.01f);

        this.HidePanel();

        isAnimateOut = false;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// -300 is the same off-screen x that AnimateOut tweens to.
    /// </summary>
    private void HidePanel()
    {
        this.SetPosition(-300);
    }
}
