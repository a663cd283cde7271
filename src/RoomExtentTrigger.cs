/*
 * Raises OnBallHitRoomExtentTrigger with the ball's GameObject when an object with a Ball
 * component, on any of the four ball layers, enters this trigger.
 */
using UnityEngine;

public class RoomExtentTrigger : MonoBehaviour
{
    public delegate void OnBallHitRoomExtentTriggerHandler(GameObject ball);

    public static event OnBallHitRoomExtentTriggerHandler OnBallHitRoomExtentTrigger;

    private void OnTriggerEnter(Collider collider)
    {
        // Objects without a Ball component are skipped before the layer checks.
        if (collider.GetComponent<Ball>() == null)
        {
            return;
        }

        if (collider.gameObject.layer == LayerMask.NameToLayer("Ball") ||
            collider.gameObject.layer == LayerMask.NameToLayer("ShadowBall") ||
            collider.gameObject.layer == LayerMask.NameToLayer("OldBall") ||
            collider.gameObject.layer == LayerMask.NameToLayer("ReplayBall"))
        {
            if (OnBallHitRoomExtentTrigger != null)
            {
                OnBallHitRoomExtentTrigger.Invoke(collider.gameObject);
            }
        }
    }
}
