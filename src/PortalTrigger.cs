/*
 * Moves balls between paired portals, or hands them to BallController when no target portal is
 * set. Entering marks the ball as in a portal and records its destination. The ball is then placed
 * at the mirrored spot at the target, with its velocity turned to leave through the target. The
 * mark is cleared only when the ball exits the portal it was sent to, which stops the target from
 * sending it straight back.
 */
using UnityEngine;

public class PortalTrigger : MonoBehaviour
{
    [SerializeField]
    private Transform targetPortal;

    /// <summary>
    /// The trigger's mesh is hidden at runtime; only its collider is used.
    /// </summary>
    private void OnEnable()
    {
        var renderer = GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            renderer.enabled = false;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (IsCollisionValid(collider))
        {
            var ball = collider.gameObject.GetComponent<Ball>();

            // Ignores a ball that is still inside the portal it arrived through.
            if (ball.IsInPortal)
            {
                return;
            }

            ball.TargetPortal = targetPortal != null ? targetPortal.gameObject : null;
            ball.IsInPortal = true;

            if (targetPortal == null)
            {
                BallController.Instance.BallHitsBlackHolePortal(collider.gameObject);
            }
            else
            {
                var rigidbody = collider.attachedRigidbody;

                var velocity = rigidbody.velocity;

                // The body is made kinematic while its position is rewritten, then released before
                // its new velocity is set.
                rigidbody.isKinematic = true;

                // The offset from the portal to the ball is rotated by the parent's rotation and
                // mirrored across the portal's forward axis. It is then turned into the target's
                // frame and placed at the target, with z zeroed to keep the ball on the play
                // plane.
                var diff = transform.parent.rotation * ((transform.position) - collider.transform.localPosition);
                diff = Vector3.Reflect(diff, transform.forward);
                diff = targetPortal.TransformDirection(diff);
                diff += targetPortal.position;
                diff.z = 0;

                rigidbody.transform.position = diff;

                // Sound and effect play only for the live ball layer, not for shadow, old or
                // replay copies.
                if (collider.gameObject.layer == LayerMask.NameToLayer("Ball"))
                {
                    SoundController.Instance.PlaySound(SoundController.SoundType.BallHitPortal, Vector3.zero);
                    PlayHitFx();
                }

                velocity = Vector3.Reflect(velocity, transform.transform.parent.transform.parent.forward);
                // In portal-local space x is flipped and y is made positive, so after
                // TransformDirection the ball moves along the target's positive local y axis.
                velocity = transform.InverseTransformDirection(velocity);
                velocity.x *= -1f;
                velocity.y = Mathf.Abs(velocity.y);
                velocity = targetPortal.TransformDirection(velocity);
                velocity.z = 0;

                rigidbody.isKinematic = false;
                rigidbody.velocity = velocity;
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (IsCollisionValid(collider))
        {
            var ball = collider.gameObject.GetComponent<Ball>();
            // A ball sent to another portal keeps its flag when leaving the source portal. Only
            // the destination clears it, or any portal when a black-hole hit left no target.
            if (ball.TargetPortal != null && ball.TargetPortal != this.gameObject)
            {
                return;
            }

            ball.TargetPortal = null;
            ball.IsInPortal = false;

            if (collider.gameObject.layer == LayerMask.NameToLayer("Ball"))
            {
                PlayHitFx();
            }
        }
    }

    private bool IsCollisionValid(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Ball") ||
            collider.gameObject.layer == LayerMask.NameToLayer("OldBall") ||
            collider.gameObject.layer == LayerMask.NameToLayer("ShadowBall") ||
            collider.gameObject.layer == LayerMask.NameToLayer("ReplayBall"))
        {
            var ball = collider.gameObject.GetComponent<Ball>();

            if (ball != null && !ball.IsDestroyed)
            {
                return true;
            }
        }

        return false;
    }

    private void PlayHitFx()
    {
        GameObject hitFx = Instantiate(FxController.Instance.BallHitPortalFxResource, transform.position, transform.rotation);
        if (hitFx != null)
        {
            hitFx.transform.SetParent(transform);
        }
    }
}
