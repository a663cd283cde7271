/*
 * Runs the box's look through a level: on level start it shows a particle effect and moves the box
 * and its direct children to the Ball layer, then after one second triggers the begin animation;
 * on a box hit it triggers the end animation and, four seconds later, raises
 * OnBoxAnimationFinished. Popups, replays, finished rounds and level resets switch the layers back
 * to Default or Ball and turn the particles off where needed. The particle system is found once in
 * Awake under the parent and is used by most handlers, so one must exist there. Handlers are
 * attached in OnEnable and detached in OnDisable.
 */
using UnityEngine;

public class BoxPlayAnimation : MonoBehaviour
{
    #region delegates

    public delegate void OnBoxAnimationFinishedHandler();
    /// <summary>
    /// Raised four seconds after a box hit, once the end animation has had time to play.
    /// </summary>
    public static event OnBoxAnimationFinishedHandler OnBoxAnimationFinished;

    #endregion

    #region events

    #endregion

    #region constants

    #endregion

    #region enums

    #endregion

    #region inspector variables

    [SerializeField]
    private Animator currentAnimator;

    #endregion

    #region public variables

    #endregion

    #region private variables

    private ParticleSystem particleSystem;

    #endregion

    #region unity callback methods

    private void Awake()
    {
        // GetComponentInChildren takes the first match under the parent, which may sit on a
        // sibling of this object; it is switched off here until a level start turns it on.
        particleSystem = transform.parent.gameObject.GetComponentInChildren<ParticleSystem>();
        particleSystem.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        GameController.OnGameStateChanged += HandleOnGameStateChanged;
        CancelGamePopup.OnCancelPopUp += HandleOnCancelPopUp;
        GameController.OnRoundFinished += HandleOnRoundFinished;
        LevelController.OnStartLevel += HandleOnStartLevel;
        ReplayController.OnReplayStarted += HandleOnReplayStarted;
        WinBoxTrigger.OnPerfectShotTrigger += HandleOnPerfectShotTrigger;
        LevelController.OnResetLoadedLevel += HandleOnResetLoadedLevel;
        ReplayController.OnReplayFinished += HandleOnReplayFinished;
        WinBoxTrigger.OnReplayBallHitBoxTrigger += HandleOnReplayBallHitBoxTrigger;
    }

    private void OnDisable()
    {
        GameController.OnGameStateChanged -= HandleOnGameStateChanged;
        CancelGamePopup.OnCancelPopUp -= HandleOnCancelPopUp;
        GameController.OnRoundFinished -= HandleOnRoundFinished;
        LevelController.OnStartLevel -= HandleOnStartLevel;
        ReplayController.OnReplayStarted -= HandleOnReplayStarted;
        WinBoxTrigger.OnPerfectShotTrigger -= HandleOnPerfectShotTrigger;
        LevelController.OnResetLoadedLevel -= HandleOnResetLoadedLevel;
        ReplayController.OnReplayFinished -= HandleOnReplayFinished;
        WinBoxTrigger.OnReplayBallHitBoxTrigger -= HandleOnReplayBallHitBoxTrigger;
    }
    #endregion

    #region custom methods

    #endregion

    #region event handlers

    private void HandleOnReplayBallHitBoxTrigger(GameObject ball)
    {
        // During a replay, the ball reaching the box plays the hit animation.
        currentAnimator.SetTrigger("StartHit");
    }

    private void HandleOnReplayFinished()
    {
        // A finished replay reuses the box-hit path, so the end animation plays and
        // OnBoxAnimationFinished follows four seconds later; the layers then go to Default and the
        // particles are turned off.
        HandleOnGameStateChanged(GameController.PlayState.BoxHit);
        HandleOnPerfectShotTrigger();
        particleSystem.gameObject.SetActive(false);
    }

    private void HandleOnResetLoadedLevel()
    {
        particleSystem.gameObject.SetActive(false);
        // Pending triggers are cleared first so one that was set but not yet consumed cannot fire
        // after the reset; the box then goes back to idle.
        currentAnimator.ResetTrigger("StartIdle");
        currentAnimator.ResetTrigger("StartBegin");
        currentAnimator.ResetTrigger("StartEnd");
        currentAnimator.SetTrigger("StartIdle");
    }

    private void HandleOnPerfectShotTrigger()
    {
        // foreach over a Transform visits only its direct children, so deeper descendants keep
        // their layer; the same holds for the other layer loops here.
        foreach (Transform child in transform)
        {
            child.gameObject.layer = LayerMask.NameToLayer("Default");
        }
        gameObject.layer = LayerMask.NameToLayer("Default");
    }

    private void HandleOnReplayStarted()
    {
        // A replay starts like a level, particles and the delayed begin animation included, but
        // the layers are then put back to Default at once.
        HandleOnStartLevel();

        foreach (Transform child in transform)
        {
            child.gameObject.layer = LayerMask.NameToLayer("Default");
        }
        gameObject.layer = LayerMask.NameToLayer("Default");
    }
    
    private void HandleOnStartLevel()
    {
        gameObject.layer = LayerMask.NameToLayer("Default");
        ActivateBoxGlowing();
        // The begin animation waits one second after level start.
        Invoke("PlayStartAnimation", 1.0f);
    }

    private void HandleOnRoundFinished(MultiplayerMatch match, bool perfect)
    {
        // A finished round puts the box layers on Default, as a shown popup does, and hides the
        // particles.
        HandleOnCancelPopUp(true, false);
        particleSystem.gameObject.SetActive(false);
    }

    private void HandleOnCancelPopUp(bool isShown, bool yesButtonPressed)
    {
        // A shown popup, or one closed with yes, puts the box on Default; closing it any other way
        // puts it back on Ball, the layer a level start gives it.
        if (isShown || yesButtonPressed)
        {
            gameObject.layer = LayerMask.NameToLayer("Default");

            foreach (Transform child in transform)
            {
                child.gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }
        else
        {
            gameObject.layer = LayerMask.NameToLayer("Ball");

            foreach (Transform child in transform)
            {
                child.gameObject.layer = LayerMask.NameToLayer("Ball");
            }
        }
    }

    private void HandleOnGameStateChanged(GameController.PlayState gameState)
    {
        // Only BoxHit acts here; other play states are ignored.
        if (gameState == GameController.PlayState.BoxHit)
        {
            currentAnimator.ResetTrigger("StartBegin");
            currentAnimator.ResetTrigger("StartEnd");

            currentAnimator.SetTrigger("StartEnd");

            // Cancelling first means a repeated BoxHit restarts the four-second wait instead of
            // raising the event twice.
            CancelInvoke("TriggerGameEnd");
            Invoke("TriggerGameEnd", 4.0f);
        }
    }

    private void TriggerGameEnd()
    {
        if (OnBoxAnimationFinished != null)
        {
            OnBoxAnimationFinished();
        }
    }

    #endregion

    #region next level

    private void PlayStartAnimation()
    {
        // Clearing all three triggers keeps an earlier, unconsumed trigger from firing after
        // StartBegin.
        currentAnimator.ResetTrigger("StartIdle");
        currentAnimator.ResetTrigger("StartBegin");
        currentAnimator.ResetTrigger("StartEnd");

        currentAnimator.SetTrigger("StartBegin");
    }

    private void ActivateBoxGlowing()
    {
        // The start, reset, round, replay and popup paths switch the particles and layers set here
        // back off or to Default.
        particleSystem.gameObject.SetActive(true);

        gameObject.layer = LayerMask.NameToLayer("Ball");

        foreach (Transform child in transform)
        {
            child.gameObject.layer = LayerMask.NameToLayer("Ball");
        }
    }

    #endregion

    #region coroutines

    #endregion

    #region torlerable validations

    #endregion
}
