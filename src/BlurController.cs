/*
 * Drives a BlurOptimized image effect on this object from game events: screen changes, the cancel
 * popup, tutorial level spawns and finished rounds. Opening tweens the blur size up to 2 over one
 * second with iTween; closing tweens it down to 0 and, one second later, disables the effect and
 * raises OnDisableBlur. Each event path first stops the running tween and cancels the pending
 * disable, so the latest event decides the blur state. Handlers are attached in OnEnable, where
 * the effect component is also looked up, and detached in OnDisable.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class BlurController : MonoBehaviour
{
    #region delegates

    #endregion

    #region events

    public delegate void OnDisableBlurHandler();
    /// <summary>
    /// Raised after the blur effect has been switched off at the end of a fade-out.
    /// </summary>
    public static event OnDisableBlurHandler OnDisableBlur;

    #endregion

    #region constants

    #endregion

    #region enums

    #endregion

    #region inspector variables

    #endregion

    #region public variables

    #endregion

    #region private variables

    private BlurOptimized blurEffect;

    #endregion

    #region unity callback methods

    private void OnEnable()
    {
        blurEffect = gameObject.GetComponent<BlurOptimized>();

        GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
        CancelGamePopup.OnCancelPopUp += HandleOnCancelPopUp;
        TutorialController.OnTutorialLevelSpawn += HandleOnTutorialLevelSpawn;
        GameController.OnRoundFinished += HandleOnRoundFinished;
    }

    private void OnDisable()
    {
        GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
        CancelGamePopup.OnCancelPopUp -= HandleOnCancelPopUp;
        TutorialController.OnTutorialLevelSpawn -= HandleOnTutorialLevelSpawn;
        GameController.OnRoundFinished -= HandleOnRoundFinished;
    }

    #endregion

    #region custom methods

    #endregion

    #region event handlers

    private void HandleOnRoundFinished(MultiplayerMatch match, bool perfect)
    {
        // A finished round opens the blur the same way a shown popup does.
        HandleOnDialogOpenClosed(true);
    }

    private void HandleOnGameScreenChanged(GameState.GameScreen gameScreen)
    {
        iTween.Stop(gameObject);
        CancelInvoke("DisableBlurEffect");

        // On these three screens the blur starts at full size and fades out by itself after 2
        // seconds; on any other screen it stays at size 2 until a dialog event closes it.
        if (gameScreen == GameState.GameScreen.PlayRoom || gameScreen == GameState.GameScreen.Tutorial || gameScreen == GameState.GameScreen.Replay)
        {
            blurEffect.enabled = true;
            blurEffect.blurSize = 2.0f;
            Invoke("HandleOnDialogOpenClosed", 2.0f);
        }
        else
        {
            blurEffect.enabled = true;
            blurEffect.blurSize = 2.0f;
        }
    }

    private void HandleOnTutorialLevelSpawn()
    {
        // A spawned tutorial level is handled as a switch to the Tutorial screen, so it too shows
        // full blur and then fades it out.
        HandleOnGameScreenChanged(GameState.GameScreen.Tutorial);
    }

    private void HandleOnCancelPopUp(bool isShown, bool yesButtonPressed)
    {
        // Only the popup's visibility decides open or close; the button state is not used here.
        HandleOnDialogOpenClosed(isShown);
    }

    /// <summary>
    /// Parameterless form that Invoke can reach by name; it fades the blur out.
    /// </summary>
    private void HandleOnDialogOpenClosed()
    {
        HandleOnDialogOpenClosed(false);
    }

    private void HandleOnDialogOpenClosed(bool isOpen)
    {
        // A running fade and a pending fade-out or disable are stopped first, so they cannot
        // drive or turn off the blur set below.
        iTween.Stop(gameObject);
        CancelInvoke("DisableBlurEffect");
        CancelInvoke("HandleOnDialogOpenClosed");

        if (isOpen)
        {
            // The tween value is doubled in FadeInOutBlur, so the start value is halved and fading
            // to 1 gives a blur size of 2.
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", blurEffect.blurSize / 2.0f,
                "to", 1,
                "easetype", iTween.EaseType.easeOutCubic,
                "time", 1,
                "onupdatetarget", gameObject,
                "onupdate", "FadeInOutBlur"
                ));

            // Enabled right away so the blur is visible while it grows.
            blurEffect.enabled = true;
        }
        else
        {
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", blurEffect.blurSize / 2.0f,
                "to", 0,
                "easetype", iTween.EaseType.easeOutCubic,
                "time", 1,
                "onupdatetarget", gameObject,
                "onupdate", "FadeInOutBlur"
                ));

            // Matches the one-second tween, so the effect is turned off once the size has reached
            // 0.
            Invoke("DisableBlurEffect", 1.0f);
        }
    }

    #endregion

    #region next level

    private void DisableBlurEffect()
    {
        blurEffect.enabled = false;

        if (OnDisableBlur != null)
        {
            OnDisableBlur();
        }
    }

    private void FadeInOutBlur(float value)
    {
        // Turns the tween value back into a blur size; a tween from 1 to 0 moves blurSize from 2
        // to 0.
        blurEffect.blurSize = (value * 2.0f);
    }

    #endregion

    #region coroutines

    #endregion

    #region torlerable validations

    #endregion
}
