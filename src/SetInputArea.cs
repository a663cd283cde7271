/*
 * Drives the look of a touch input area: the opacity of its material, a tinted flash when a finger
 * leaves the area, and an optional child Animator with a gradient image. Awake caches the animator
 * (disabled) and the gradient image found by sprite name, takes the mesh material and hides it.
 * Start assigns an id, replaces any child Canvas with one on this object, and creates a tagged
 * ShadowBallParent child. A level or replay start fades the area in and starts the animator two
 * seconds later. A box hit, or a replay ending or being skipped, fades it out and deactivates it.
 * Two flags stop the restriction feedback from restarting while it is already showing or being
 * stopped.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SetInputArea : MonoBehaviour
{
    [SerializeField]
    Material uiMaterial;

    public int Id
    {
        get;
        private set;
    }

    private Animator animator;
    private Image gradientImage;
    public GameObject ShadowBallParent;
    private bool isRestrictionFeedbackActive;
    private bool isStoppingRestriction;
    /// <summary>
    /// This is the tint the restriction feedback ping-pongs toward and ends on.
    /// </summary>
    Color feedbackTargetColor = new Color(0.9137255f, 0.7490196f, 0.40784314f);

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            // The animator stays off until StartAnimator enables it two seconds after a level or
            // replay starts.
            animator.enabled = false;
            Image[] images = animator.GetComponentsInChildren<Image>();

            for (int i = 0; i < images.Length; ++i)
            {
                // The first child image whose sprite name contains "Gradient" is used; it stays
                // hidden until StartAnimator.
                if (images[i].sprite.name.Contains("Gradient"))
                {
                    gradientImage = images[i];
                    break;
                }
            }

            if (gradientImage != null)
            {
                gradientImage.enabled = false;
            }
        }

        // Renderer.material gives this renderer its own material instance, so opacity and colour
        // changes affect only this input area.
        uiMaterial = GetComponent<MeshRenderer>().material;

        FadeInOut(0);
    }

    void Start()
    {
        // The id comes from InputController and is assigned in Start, after every Awake has run.
        Id = InputController.GetNewInputAreaId();

        //if canvas already exists (creating bug red cross), destroy it
        Canvas existingCanvas = GetComponentInChildren<Canvas>();
        if (existingCanvas != null)
        {
            Destroy(existingCanvas);
        }

        //add canvas to input area
        this.gameObject.AddComponent<Canvas>();

        //add shadowball parent
        ShadowBallParent = new GameObject();
        // Keeping local scale at one means the child follows this area's transform without extra
        // scaling.
        ShadowBallParent.transform.SetParent(transform);
        ShadowBallParent.transform.localScale = Vector3.one;
        ShadowBallParent.name = "ShadowBallParent";
        ShadowBallParent.tag = "ShadowBallParent";
    }

    void OnEnable()
    {
        LevelController.OnStartLevel += HandleOnStartLevel;

        ReplayController.OnReplayStarted += HandleOnStartLevel;
        ReplayController.OnReplayFinished += HandleOnReplayFinished;
        ReplayController.OnReplaySkipped += HandleOnReplayFinished;
        GameController.OnGameStateChanged += HandleOnGameStateChanged;
        LevelController.OnResetLoadedLevel += HandleOnResetLoadedLevel;
        InputController.OnFingerOutsideArea += HandleOnFingerOutsideArea;
    }

    void OnDisable()
    {
        LevelController.OnStartLevel -= HandleOnStartLevel;

        ReplayController.OnReplayStarted -= HandleOnStartLevel;
        ReplayController.OnReplayFinished -= HandleOnReplayFinished;
        ReplayController.OnReplaySkipped -= HandleOnReplayFinished;
        GameController.OnGameStateChanged -= HandleOnGameStateChanged;
        LevelController.OnResetLoadedLevel -= HandleOnResetLoadedLevel;
        InputController.OnFingerOutsideArea -= HandleOnFingerOutsideArea;
    }

    void HandleOnResetLoadedLevel()
    {
        if (animator != null)
        {
            animator.ResetTrigger("StartBegin");
            animator.ResetTrigger("StartIdle");
            // Clearing both triggers before setting StartIdle leaves only the idle transition
            // pending.
            animator.SetTrigger("StartIdle");
        }

        // Running fade tweens are stopped so they can't overwrite the zero opacity set next.
        iTween.Stop(gameObject);
        FadeInOut(0);
    }

    void HandleOnStartLevel()
    {
        FadeInOut(0);

        //fade in
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 0f,
            "to", 1f,
            "easetype", iTween.EaseType.easeInOutQuint,
            "time", 1.0f,
            "onupdatetarget", gameObject,
            "onupdate", "FadeInOut"
        ));

        // This fires two seconds in, one second after the fade-in has finished.
        Invoke("StartAnimator", 2);
    }

    void HandleOnGameStateChanged(GameController.PlayState gameState)
    {
        if (gameState == GameController.PlayState.BoxHit)
        {
            if (animator != null)
            {
                animator.ResetTrigger("StartBegin");
                animator.ResetTrigger("StartIdle");
                animator.SetTrigger("StartIdle");
                animator.enabled = false;
            }

            // Repeated box hits don't restart the stop; StopRestrictionFeedback clears the flag
            // when it ends.
            if (!isStoppingRestriction)
            {
                isStoppingRestriction = true;
                StopCoroutine("StartRestrictionFeedback");
                StartCoroutine(StopRestrictionFeedback());
            }

            HideAndDeactivate();
        }
    }

    void HandleOnReplayFinished()
    {
        HideAndDeactivate();
    }

    void HideAndDeactivate()
    {
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", 1f,
            "to", 0f,
            "easetype", iTween.EaseType.easeInOutQuint,
            "time", 1.0f,
            "onupdatetarget", gameObject,
            "onupdate", "FadeInOut"
        ));

        // Deactivation comes 1.1 seconds later, just after the one-second fade-out; it triggers
        // OnDisable, which removes every handler.
        Invoke("DeactivateObject", 1.1f);
    }

    void HandleOnFingerOutsideArea(bool showFeedback)
    {
        if (showFeedback)
        {
            // While the feedback is showing, further outside-area reports are ignored until a stop
            // clears the flag.
            if (isRestrictionFeedbackActive)
                return;

            isRestrictionFeedbackActive = true;
            StopCoroutine(StopRestrictionFeedback());
            StartCoroutine("StartRestrictionFeedback");
        }
        else
        {
            // A stop already in progress is not started again.
            if (isStoppingRestriction)
                return;

            isStoppingRestriction = true;
			StopCoroutine("StartRestrictionFeedback");
            StartCoroutine(StopRestrictionFeedback());
        }
    }

    void DeactivateObject()
    {
        gameObject.SetActive(false);
    }

    void StartAnimator()
    {
        if (gradientImage != null)
        {
            gradientImage.enabled = true;
        }

        animator.enabled = true;

        animator.ResetTrigger("StartBegin");
        animator.ResetTrigger("StartIdle");
        animator.SetTrigger("StartBegin");
    }

    void FadeInOut(float value)
    {
        uiMaterial.SetFloat("_Opacity", value);
    }

    IEnumerator StartRestrictionFeedback()
    {
        // This stops every iTween on the object, including any opacity fade in progress.
        iTween.Stop(gameObject);

        yield return new WaitForSeconds(0.01f);

        SetColor(Color.white);

        SoundController.Instance.PlaySound(SoundController.SoundType.InputRestriction, Vector3.zero);

        // The colour ping-pongs between white and the tint in 0.05-second legs; it is stopped
        // after one leg and set to the tint, so the area stays tinted until stopped.
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", Color.white,
            "to", feedbackTargetColor,
            "looptype", iTween.LoopType.pingPong,
            "time", 0.05f,
            "onupdatetarget", gameObject,
            "onupdate", "SetColor"

        ));

        yield return new WaitForSeconds(0.05f);

        iTween.Stop(gameObject);

        yield return new WaitForSeconds(0.01f);

        SetColor(feedbackTargetColor);
    }

    /// <summary>
    /// Clearing both flags at the end lets the next outside-area report start the feedback again.
    /// </summary>
    IEnumerator StopRestrictionFeedback()
    {
        iTween.Stop(gameObject);
        yield return new WaitForSeconds(0.01f);
        SetColor(Color.white);
        isRestrictionFeedbackActive = false;
        isStoppingRestriction = false;
    }

    void SetColor(Color color)
    {
        uiMaterial.color = color;
    }
}
