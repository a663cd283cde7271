/*
 * Slides a UI popup down from y 100 to 0 in 0.25 s each time it is enabled, optionally waits, then
 * slides it back to 100 and deactivates it. iTween calls SetPosition and the completion methods by
 * name, so these private methods must keep their names and signatures. isAnimateIn and
 * isAnimateOut keep a slide from being started again while it runs.
 */
using UnityEngine;

public class PopupTween : MonoBehaviour {

    [SerializeField]
    private bool hideAutomatically = true;
    [SerializeField]
    private float hideAutomaticallyTime = 1.0f;

    /// <summary>
    /// Duration in seconds of each slide.
    /// </summary>
    private float tweenTime = 0.25f;

    private RectTransform rectTransform;

    private Vector3 currentPosition;

    private bool isAnimateIn;
    private bool isAnimateOut;

	// Use this for initialization
	void Awake () {
        rectTransform = GetComponent<RectTransform>();
	}
	
    void OnEnable()
    {
        // Clears any hide scheduled during an earlier showing and any running tween before the
        // popup is placed at its start point.
        CancelInvoke();
        iTween.Stop(gameObject);

        isAnimateIn = false;
        isAnimateOut = false;
        
        currentPosition = rectTransform.anchoredPosition;
        currentPosition.y = 100.0f;
        rectTransform.anchoredPosition = currentPosition;

        AnimatePopupIn();
    }

    private void AnimatePopupIn()
    {
        if (isAnimateIn) return;

        isAnimateIn = true;
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", rectTransform.anchoredPosition.y,
            "to", 0.0f,
            "time", this.tweenTime,
            "onupdate", "SetPosition",
            "onupdatetarget", this.gameObject,
            "oncomplete", "StopAnimateInAndStartAnimateOut",
            "oncompletetarget", gameObject
            ));
    }
    /// <summary>
    /// Snaps to exactly 0, so the end position does not depend on the last tween update. The
    /// auto-hide delay starts only here, after the slide in finishes.
    /// </summary>
    private void StopAnimateInAndStartAnimateOut()
    {
        isAnimateIn = false;

        iTween.Stop(gameObject);
        SetPosition(0.0f);

        if (hideAutomatically)
        {
            // With the default 1 s, the popup stays fully shown for 1 s before sliding out.
            Invoke("AnimatePopupOut", hideAutomaticallyTime);
        }
    }

    private void AnimatePopupOut()
    {
        if (isAnimateOut) return;

        isAnimateOut = true;
        // Stops a slide in that is still running, so an early AnimateOut starts from the popup's
        // current position. That slide's completion callback then never runs.
        iTween.Stop(gameObject);
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", rectTransform.anchoredPosition.y,
            "to", 100.0f,
            "time", this.tweenTime,
            "onupdate", "SetPosition",
            "onupdatetarget", this.gameObject,
            "oncomplete", "StopTweenAndDeactivate",
            "oncompletetarget", gameObject
            ));
    }

    private void StopTweenAndDeactivate()
    {
        isAnimateOut = false;

        iTween.Stop(gameObject);
        // After deactivation, the next SetActive(true) runs OnEnable and replays the slide in.
        gameObject.SetActive(false);
    }

    public void AnimateOut()
    {
        AnimatePopupOut();
    }

    public void SetHidePopup(bool hide)
    {
        hideAutomatically = hide;
    }
    /// <summary>
    /// Also switches auto-hide on. The new time applies when the next slide in completes.
    /// </summary>
    public void SetTimeTillHideAutomatically(float time)
    {
        SetHidePopup(true);
        hideAutomaticallyTime = time;
    }

    /// <summary>
    /// Only y changes; the anchored x keeps its value.
    /// </summary>
    private void SetPosition(float yPos)
    {
        currentPosition = rectTransform.anchoredPosition;
        currentPosition.y = yPos;
        rectTransform.anchoredPosition = currentPosition;
    }
}
