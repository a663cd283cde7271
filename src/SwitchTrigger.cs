/*
 * Toggles a set of level objects when a live ball on the Ball layer enters this trigger. It shows
 * an on or off switch visual built from a prefab in Awake. Activation starts every target's
 * animation and may schedule an automatic revert. A second toggle or the timer reverts the
 * targets, and the start of any input drag resets the targets and the switch. A short cooldown
 * flag ignores repeated entries. The timed steps use Invoke by method name, so those method names
 * must not change.
 */
using UnityEngine;

public class SwitchTrigger : MonoBehaviour
{
    [SerializeField]
    private float isBallInTriggerCoolDownTime = 0.2f;

    [SerializeField]
    private LevelObject[] targetObject;

    [SerializeField]
    private GameObject newSwitchPrefab;

    /// <summary>
    /// Seconds before an active switch reverts by itself; 0 turns the timed revert off.
    /// </summary>
    [SerializeField]
    private int triggerDeactivationTime;

    private GameObject triggerActiveFx;
    private GameObject triggerInActiveFx;

    private bool isBallInTrigger;
    private bool isActive;

    private void Awake()
    {
        var meshRenderer = GetComponent<MeshRenderer>();
        if (meshRenderer != null)
        {
            meshRenderer.enabled = false;
        }

        var instance = Instantiate(newSwitchPrefab);
        instance.transform.SetParent(transform);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localEulerAngles = Vector3.zero;
        triggerActiveFx = instance.GetComponent<Switch>().SwitchOn;
        triggerInActiveFx = instance.GetComponent<Switch>().SwitchOff;
    }

    private void OnEnable()
    {
        InputController.OnDragStart += HandleOnDragStart;
    }

    private void OnDisable()
    {
        InputController.OnDragStart -= HandleOnDragStart;
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (IsCollisionValid(collider))
        {
            // Debounce: with a 0.2 s cooldown, a ball entering again 0.1 s later is ignored until
            // ResetBallIsInTrigger clears the flag.
            if (isBallInTrigger)
            {
                return;
            }

            isBallInTrigger = true;
            isActive = !isActive;

            Invoke("ResetBallIsInTrigger", isBallInTriggerCoolDownTime);

            if (isActive)
            {
                for (int i = 0; i < targetObject.Length; i++)
                {
                    targetObject[i].StartAnimation();
                }

                if (triggerDeactivationTime > 0.01f)
                {
                    Invoke("RevertAnimation", triggerDeactivationTime);
                }
            }
            else
            {
                // Drops a pending timed revert so it does not run after this manual revert.
                CancelInvoke("RevertAnimation");

                for (int i = 0; i < targetObject.Length; i++)
                {
                    targetObject[i].RevertAnimation();
                }

                SoundController.Instance.PlaySound(SoundController.SoundType.DeactivateSwitch, Vector3.zero);
            }

            SetEffect(isActive);
        }
    }

    private void SetEffect(bool triggerIsActive)
    {
        if (triggerActiveFx)
        {
            triggerActiveFx.SetActive(triggerIsActive);
        }

        if (triggerInActiveFx)
        {
            triggerInActiveFx.SetActive(!triggerIsActive);
        }

        // Only the activation sound is played here; the deactivation sound comes from the callers.
        if (triggerIsActive)
        {
            SoundController.Instance.PlaySound(SoundController.SoundType.ActivateSwitch, Vector3.zero);
        }
    }

    private bool IsCollisionValid(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Ball"))
        {
            var ball = collider.gameObject.GetComponent<Ball>();

            if (ball != null && !ball.IsDestroyed)
            {
                return true;
            }
        }

        return false;
    }

    private void RevertAnimation()
    {
        for (int i = 0; i < targetObject.Length; i++)
        {
            targetObject[i].RevertAnimation();
        }

        SoundController.Instance.PlaySound(SoundController.SoundType.DeactivateSwitch, Vector3.zero);
        Reset();
    }

    private void HandleOnDragStart(Vector2 startPosition)
    {
        for (int i = 0; i < targetObject.Length; i++)
        {
            targetObject[i].Reset();
        }

        Reset();
    }

    /// <summary>
    /// Clears the cooldown at once and shows the off visual without playing a sound.
    /// </summary>
    private void Reset()
    {
        CancelInvoke("ResetBallIsInTrigger");
        CancelInvoke("RevertAnimation");

        isBallInTrigger = false;
        isActive = false;

        SetEffect(false);
    }

    private void ResetBallIsInTrigger()
    {
        isBallInTrigger = false;
    }
}
