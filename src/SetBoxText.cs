/*
 * Fades a white text label in when a level starts and out when a round finishes, using iTween
 * value tweens that drive only its alpha through FadeInOut. Enabling and level resets put the text
 * back upright and fully transparent, so each level starts with it hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetBoxText : MonoBehaviour
{

    [SerializeField]
    Text text;

    private void OnEnable()
    {
        GameController.OnRoundFinished += HandleOnRoundFinished;
        LevelController.OnStartLevel += HandleOnStartLevel;
        LevelController.OnResetLoadedLevel += HandleOnResetLoadedLevel;

        Reset();
    }

    void OnDisable()
    {
        GameController.OnRoundFinished -= HandleOnRoundFinished;
        LevelController.OnStartLevel -= HandleOnStartLevel;
        LevelController.OnResetLoadedLevel -= HandleOnResetLoadedLevel;
    }

    void HandleOnResetLoadedLevel()
    {
        Reset();
    }

    void Reset()
    {
        // Rotation is reset here as well as alpha, so any tilt left from an earlier round is
        // cleared.
        text.gameObject.transform.rotation = Quaternion.identity;
        text.color = new Color(1, 1, 1, 0);
    }

    void HandleOnStartLevel()
    {
        // After a 0.25-second delay, the alpha fades to 0.8 over one second, starting from the
        // current alpha so a fade-out still in progress doesn't jump.
        iTween.ValueTo(gameObject, iTween.Hash(
            "delay", 0.25f,
            "from", text.color.a,
            "to", 0.8,
            "easetype", iTween.EaseType.easeInOutQuint,
            "time", 1,
            "onupdatetarget", gameObject,
            "onupdate", "FadeInOut"
        ));  
    }

    void HandleOnRoundFinished(MultiplayerMatch match, bool perfect)
    {
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", text.color.a,
            "to", 0,
            "easetype", iTween.EaseType.easeInOutQuint,
            "time", 1,
            "onupdatetarget", gameObject,
            "onupdate", "FadeInOut"
        ));  
    }

    /// <summary>
    /// Red, green and blue stay at 1; only alpha changes.
    /// </summary>
    void FadeInOut(float value)
    {
        text.color = new Color(1, 1, 1, value);
    }
}
