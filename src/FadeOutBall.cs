/*
 * Fades a ball's shader _Opacity from 1 to 0 at 1.5 per second, which takes about 0.67 s, and
 * stops the ball's particles once it is invisible. The object is destroyed 2 s after being
 * enabled.
 */
using UnityEngine;

public class FadeOutBall : MonoBehaviour
{
    public float TimePassed = 0.0f;
    private Renderer ballRenderer;

    private bool isActive = false;

    // Use this for initialization
    void OnEnable()
    {
        // The renderer may sit on a child object. If none is found, this call does not set
        // isActive, and the fade and destroy do not start.
        ballRenderer = gameObject.GetComponentInChildren<Renderer>();

        if (ballRenderer == null)
            return;

        ballRenderer.material.SetFloat("_Opacity", 1.0f);
        // Re-enabling restarts both the opacity and the 2 s timer.
        TimePassed = 0.0f;

        isActive = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!isActive) return;

        if (gameObject == null)
        {
            return;
        }

        TimePassed += Time.deltaTime;

        if (TimePassed > 0 && ballRenderer != null)
        {
            float currOpacity = ballRenderer.material.GetFloat("_Opacity");
            currOpacity = Mathf.Clamp(currOpacity - Time.deltaTime * 1.5f, 0.0f, 1.0f);
            ballRenderer.material.SetFloat("_Opacity", currOpacity);

            // Once opacity is at zero this branch runs every frame until the destroy, calling
            // StopParticleSystem each time.
            if (currOpacity <= 0.0001f)
            {
                Ball ballComponent = GetComponent<Ball>();

                if(ballComponent == null)
                    ballComponent = GetComponentInChildren<Ball>();

                if (ballComponent != null)
                {
                    ballComponent.StopParticleSystem();
                }
            }
        }

        if (TimePassed > 2.0f)
        {
            Destroy(gameObject);
        }
    }
}
