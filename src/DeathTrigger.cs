/*
 * Raises OnBallHitDeathTrigger for an active ball on any of the four ball layers once it has
 * stayed in contact with this collider for more than one second. Entering records the contact
 * time. After that second, every stay callback raises the event again with the ball's GameObject.
 */
using UnityEngine;

public class DeathTrigger : MonoBehaviour
{
    public delegate void OnBallHitDeathTriggerHandler(GameObject ball);

    private bool checkCollision;
    /// <summary>
    /// There is one timestamp per trigger, so any valid ball entering restarts the one-second wait
    /// for all balls touching it.
    /// </summary>
    private float collisionTimer;

    public static event OnBallHitDeathTriggerHandler OnBallHitDeathTrigger;

    private void OnCollisionEnter(Collision collision)
    {
        if (IsCollisionValid(collision))
        {
            collisionTimer = Time.time;
            checkCollision = true;
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (IsCollisionValid(collision))
        {
            // For example, contact starting at 10.0 s fires on the first stay after 11.0 s, and
            // again on every physics step while contact lasts.
            if ((Time.time - collisionTimer) > 1f)
            {
                if (OnBallHitDeathTrigger != null)
                {
                    OnBallHitDeathTrigger.Invoke(collision.collider.gameObject);
                }
            }
        }
    }

    private bool IsCollisionValid(Collision collision)
    {
        if (collision.collider.gameObject.layer != LayerMask.NameToLayer("Ball") &&
            collision.collider.gameObject.layer != LayerMask.NameToLayer("ShadowBall") &&
            collision.collider.gameObject.layer != LayerMask.NameToLayer("OldBall") &&
            collision.collider.gameObject.layer != LayerMask.NameToLayer("ReplayBall"))
        {
            return false;
        }

        var ball = collision.collider.GetComponent<Ball>();

        if (!ball.IsBallActive())
        {
            return false;
        }

        return true;
    }
}
