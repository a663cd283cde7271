/*
 * Shows the time left until energy recovers, on the Text of the same object. On enable it clears
 * the text and starts refreshing each frame if EnergyController reports energy to recover. It
 * clears and stops when all slots are recovered. Seconds are formatted by
 * Helpers.GetTimeStringFromSeconds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The component for displaying the energy recover time in the GameBreaker and Result sreen.
/// </summary>
public class EnergyRecoverTime : MonoBehaviour
{
	private Text energyRecoverTimeText;
	private bool updateTime;

	private void Awake()
	{
		energyRecoverTimeText = GetComponent<Text>();
	}

	private void OnEnable()
	{
		// Clears first, so the text stays empty when nothing needs recovering.
		ResetTimer();

		if (EnergyController.Instance.HasToRecoverEnergy()) {
			energyRecoverTimeText.text = GetTimeAsString();
			updateTime = true;
		}

		EnergyController.OnAllEnergySlotsCompletlyRecovered += HandleOnAllEnergySlotsCompletlyRecovered;
	}

	private void OnDisable()
	{
		EnergyController.OnAllEnergySlotsCompletlyRecovered -= HandleOnAllEnergySlotsCompletlyRecovered;
	}

	private void Update()
	{
		// Polls EnergyController every frame, so the shown seconds follow its current remaining
		// duration.
		if (updateTime) {
			energyRecoverTimeText.text = GetTimeAsString();
		}
	}

	private void HandleOnAllEnergySlotsCompletlyRecovered()
	{
		ResetTimer();
	}

	private void ResetTimer()
	{
		energyRecoverTimeText.text = string.Empty;
		updateTime = false;
	}

	private string GetTimeAsString()
	{
		return ConvertTimeToString(EnergyController.Instance.GetCurrentRecoverEnergyDurationInSeconds());
	}

	private string ConvertTimeToString(int timeInSeconds)
	{
		return Helpers.GetTimeStringFromSeconds(timeInSeconds, false);
	}
}
