/*
 * Plays a hit response when an object on the Ball or ReplayBall layer enters the trigger. It
 * spawns an effect prefab at the ball, plays a sound scaled by velocity, and briefly flashes the
 * emission of a renderer found under this object's grandparent. The ball's speed sets the flash
 * peak. A coroutine runs a ping-pong iTween of the brightness and then restores it, and each new
 * hit stops the running coroutine before starting over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallHitEffectTrigger : MonoBehaviour
{
    private Renderer modelRenderer;

    private ParticleSystem[] particleSystems;

    private float spawnBrightness;

    private float targetBrightness;

    private float forceValue;

    [SerializeField]
    private Color targetMaterialEmissionColor = Color.white;

    [SerializeField]
    private float materialAnimationTime = 0.2f;

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("Ball") &&
            collider.gameObject.layer != LayerMask.NameToLayer("ReplayBall"))
        {
            return;
        }

        Instantiate(FxController.Instance.BallHitWallFxResource, collider.transform.position, FxController.Instance.BallHitWallFxResource.transform.rotation);

        SoundController.Instance.PlaySound(SoundController.SoundType.BallHitWall, collider.attachedRigidbody.velocity);

        // Cuts off a flash from an earlier hit so the new one restarts its timing.
        StopAllCoroutines();

        forceValue = collider.gameObject.GetComponent<Rigidbody>().velocity.magnitude;
        // Speed is mapped toward the spawnBrightness to 1 range, and the clamp keeps the result
        // inside it for any speed, including speeds of 25 or more.
        targetBrightness = Mathf.Clamp(Helpers.FXLinear(forceValue, 0f, 25f, spawnBrightness, 1f), spawnBrightness, 1f);

        StartCoroutine(PlayMaterialAnimtion());
    }

    private IEnumerator PlayMaterialAnimtion()
    {
        Transform parent = transform.parent;

        if (parent == null)
        {
            yield break;
        }

        parent = parent.transform.parent;

        if (parent == null)
        {
            yield break;
        }

        modelRenderer = parent.GetComponentInChildren<Renderer>();

        if (modelRenderer == null)
        {
            yield break;
        }

        // Ping-pong with half the time each way makes one rise and fall fill
        // materialAnimationTime: at 0.2 that is 0.1 s up and 0.1 s down. iTween calls SetColor by
        // name on this object, so renaming SetColor breaks the update.
        iTween.ValueTo(modelRenderer.gameObject, iTween.Hash("from", spawnBrightness, "to", targetBrightness, "looptype", iTween.LoopType.pingPong, "time", materialAnimationTime / 2, "onupdate", "SetColor",
                                                             "onupdatetarget", this.gameObject));

        yield return new WaitForSeconds(materialAnimationTime);

        iTween.Stop(modelRenderer.gameObject);
        SetColor(spawnBrightness);

        modelRenderer = null;
    }

    private void SetColor(float emissionColorBrightness)
    {
        // A brightness of 0 gives 0.856 and a brightness of 1 gives 1.1.
        modelRenderer.material.SetFloat("_EmissionValue", 0.856f + 0.244f * emissionColorBrightness);
    }
}
