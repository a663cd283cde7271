/*
 * Animates an energy icon: each enable cancels earlier animation, puts the icon back at its spawn
 * position and punches its scale. When AnimateToEnergyBar is set, it then plays a sound, flies to
 * an energy slot in the GUI, adds one energy and deactivates itself. If the icon is disabled while
 * that flight is still pending, OnDisable adds the energy at once.
 */
using UnityEngine;
using System.Collections;

public class SetPlayerResultEnergy : MonoBehaviour
{
    public bool AnimateToEnergyBar;
    Vector3 spawnPosition;
    bool animationIsRunning;

    void Awake()
    {
        // The position captured in Awake is where each enable puts the icon back.
        spawnPosition = transform.position;
    }

    void OnEnable()
    {
        StopAllCoroutines();
        iTween.Stop(gameObject);
        animationIsRunning = false;
        ResetTransform();
        StartCoroutine(PlayAnimation());
    }

    void OnDisable()
    {
        // The energy is granted here only when the flight was cut short, so it is not lost.
        if (AnimateToEnergyBar && animationIsRunning)
        {
            EnergyController.Instance.AddEnergy(1, true, true);

            gameObject.SetActive(false);
        }
    }

    IEnumerator PlayAnimation()
    {
        animationIsRunning = true;
        iTween.Stop(gameObject);

        yield return new WaitForEndOfFrame();

        iTween.PunchScale(gameObject, iTween.Hash(
            "amount", Vector3.one * 2,
            "time", 1f));

        if (AnimateToEnergyBar)
        {
            yield return new WaitForSeconds(0.5f);

            SoundController.Instance.PlaySound(SoundController.SoundType.AddEnergyLong);

            yield return new WaitForSeconds(0.5f);
            
            iTween.Stop(gameObject);

            yield return new WaitForEndOfFrame();

            transform.localScale = Vector3.one;

            int targetEnergySlot = EnergyController.Instance.GetActiveEnergySlots();
            // The slot index is capped at 5, so with six or more active slots the icon flies to
            // slot 5.
            if (targetEnergySlot >= 6)
            {
                targetEnergySlot = 5;
            }

            iTween.ValueTo(gameObject, iTween.Hash(
                "from", transform.position,
                "to", GuiController.Instance.GetEnergySlotPosition(targetEnergySlot),
                "time", 0.5f,
                "easetype", iTween.EaseType.linear,
                "onupdate", "SetPosition",
                "onupdatetarget", gameObject));

            yield return new WaitForSeconds(0.5f);

            iTween.Stop(gameObject);

            EnergyController.Instance.AddEnergy(1, true);

            // The flag is cleared before SetActive(false), so OnDisable doesn't add the energy a
            // second time.
            animationIsRunning = false;
            gameObject.SetActive(false);

            yield return new WaitForEndOfFrame();
            ResetTransform();
        }

        // Without the flight, the flag clears one second after the punch starts, which matches the
        // punch length.
        yield return new WaitForSeconds(1);

        animationIsRunning = false;
    }

    void ResetTransform()
    {
        SetPosition(spawnPosition);
        transform.localScale = Vector3.one;
    }

    void SetPosition(Vector3 targetPosition)
    {
        transform.position = targetPosition;
    }
}
