/*
 * Fades a shadow ball that starts at half opacity and destroys it at 6 s. After 4 s it loses 1.5
 * opacity per second, about 0.33 s to vanish. Once it comes within 3 units of the object tagged
 * WinBox, it fades four times as fast. If no WinBox target exists, the ball is destroyed on the
 * next frame.
 */
using UnityEngine;

public class FadeOutShadowBall : MonoBehaviour {

    private Renderer ballRenderer;
    private float timePassed;

    private bool isFastFadeOut = false;

    private bool isFadeAlpha = true;

    private GameObject target;

	// Use this for initialization
	void OnEnable () {
        ballRenderer = GetComponent<Renderer>();

        // Each enable resets the opacity, both flags and the timer, and looks the target up again.
        ballRenderer.material.SetFloat("_Opacity", 0.5f);

        isFastFadeOut = false;
        isFadeAlpha = true;
        timePassed = 0.0f;

        // FindWithTag returns null when no object has the tag, and Update then destroys the ball.
        target = GameObject.FindWithTag("WinBox");
	}
	
	// Update is called once per frame
	void Update () {

        if (target == null || gameObject == null)
        {
            Destroy(gameObject);
            return;
        }

        if (!isFastFadeOut && Vector3.Distance(gameObject.transform.position, target.transform.position) < 3.0f)
        {
            // Jumping to 4 s starts the fade at once and puts the destroy 2 s later; this happens
            // once, when the ball first comes near the box.
            timePassed = 4.0f;
            isFastFadeOut = true;
        }

        timePassed += Time.deltaTime;

        if (timePassed > 4.0f && isFadeAlpha)
        {
            float currOpacity = ballRenderer.material.GetFloat("_Opacity");
            // With the fast fade the rate is 6 per second, so 0.5 opacity is gone in about 0.08 s.
            currOpacity = Mathf.Clamp(currOpacity - Time.deltaTime * 1.5f * (isFastFadeOut ? 4.0f : 1.0f), 0.0f, 1.0f);
            ballRenderer.material.SetFloat("_Opacity", currOpacity);

            if (currOpacity <= 0.0001f)
            {
                Ball ballComponent = GetComponent<Ball>();

                if (ballComponent == null)
                    ballComponent = GetComponentInChildren<Ball>();

                if (ballComponent != null)
                {
                    ballComponent.StopParticleSystem();
                }

                // Clearing isFadeAlpha stops both the fading and the repeated particle stop after
                // opacity first reaches zero.
                isFadeAlpha = false;
            }
        }

        if (timePassed > 6.0f)
        {
            Destroy(gameObject);
        }
	}
}
