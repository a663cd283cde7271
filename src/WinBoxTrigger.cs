/*
 * Detects balls hitting the goal box and raises events for them. Replay balls raise
 * OnReplayBallHitBoxTrigger on every collision. A live Ball or OldBall raises OnBallHitBoxTrigger
 * only for the first hit after each level start, together with a golden or normal goal effect and
 * a sound. A golden goal on the play room screen also raises OnPerfectShotTrigger.
 */
using System;
using UnityEngine;

public class WinBoxTrigger : MonoBehaviour
{
    public delegate void OnReplayBallHitBoxTriggerHandler(GameObject ball);
    public delegate void OnBallHitBoxTriggerHandler(GameObject ball);
    public delegate void OnPerfectShotTriggerHandler();

    public static event OnBallHitBoxTriggerHandler OnBallHitBoxTrigger;
    public static event OnReplayBallHitBoxTriggerHandler OnReplayBallHitBoxTrigger;

    public static event OnPerfectShotTriggerHandler OnPerfectShotTrigger;

    [SerializeField]
    private GameObject Ball_Goal_Fx;

    [SerializeField]
    private GameObject Ball_GoldenGoal_Fx;

    /// <summary>
    /// Set on the first counted hit and cleared by LevelController's OnStartLevel, so only one goal
    /// per level is reported.
    /// </summary>
    private bool isHit;

    private void OnEnable()
    {
        LevelController.OnStartLevel += HandleOnStartLevel;
    }

    private void OnDisable()
    {
        LevelController.OnStartLevel -= HandleOnStartLevel;
    }

    void HandleOnStartLevel()
    {
        isHit = false;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Checked separately from isHit, so the goal flag never blocks replay hits.
        if (IsCollisionWithReplayBall(collision))
        {
            if (OnReplayBallHitBoxTrigger != null)
            {
                OnReplayBallHitBoxTrigger.Invoke(collision.collider.gameObject);
            }
        }

        if (IsCollisionValid(collision))
        {
            if (!isHit)
            {
                // Fewer than two recorded tries, such as a goal on the first try, gives the golden
                // effect; two or more gives the normal one.
                if (GameController.Instance.CurrentTries.Count < 2)
                {
                    SetBallFx(Ball_GoldenGoal_Fx);

                    // The perfect-shot event is limited to the play room screen; elsewhere only
                    // the golden effect shows.
                    if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.PlayRoom)
                    {
                        if (OnPerfectShotTrigger != null)
                        {
                            OnPerfectShotTrigger();
                        }
                    }
                }
                else
                {
                    SetBallFx(Ball_Goal_Fx);
                }

                SoundController.Instance.PlaySound(SoundController.SoundType.BallHitFinal, collision.rigidbody.velocity);

                if (OnBallHitBoxTrigger != null)
                {
                    OnBallHitBoxTrigger.Invoke(collision.collider.gameObject);
                }

                isHit = true;
            }
        }
    }

    private void SetBallFx(GameObject prefab)
    {
        GameObject fx = Instantiate(prefab);
        // The effect is placed under this trigger's parent at the local origin, with unit scale
        // and no rotation.
        fx.transform.SetParent(gameObject.transform.parent);
        fx.transform.localPosition = Vector3.zero;
        fx.transform.localScale = Vector3.one;
        fx.transform.localRotation = Quaternion.Euler(Vector3.zero);
    }

    private bool IsCollisionValid(Collision collision)
    {
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Ball") ||
            collision.collider.gameObject.layer == LayerMask.NameToLayer("OldBall"))
        {
            var ball = collision.collider.gameObject.GetComponent<Ball>();

            if (ball != null && !ball.IsDestroyed)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsCollisionWithReplayBall(Collision collision)
    {
        if (collision.collider.gameObject.layer == LayerMask.NameToLayer("ReplayBall"))
        {
            var ball = collision.collider.gameObject.GetComponent<Ball>();

            if (ball != null && !ball.IsDestroyed)
            {
                return true;
            }
        }

        return false;
    }
}
