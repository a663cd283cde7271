/*
 * Tracks the player's energy slots, spends one per round and refills them over time. A timer
 * measured with Time.time adds one slot when it expires. AddEnergy and RemoveEnergy start a new
 * timer whenever slots are below the maximum and none is running. SaveValues stores the slot
 * counts, the remaining timer seconds and the save time as JSON in PlayerPrefs, and LoadValues
 * reads them back and credits slots earned while the game was closed. Invites, Facebook login,
 * purchases and video ads grant slots, and pro players bypass the system.
 */
using UnityEngine;
using System;

public class EnergyController : MonoBehaviour {

	public delegate void OnAllEnergySlotsCompletlyRecoveredHandler();
	public static event OnAllEnergySlotsCompletlyRecoveredHandler OnAllEnergySlotsCompletlyRecovered;

	public delegate void OnEnergySlotsChangedHandler();
	public static event OnEnergySlotsChangedHandler OnEnergySlotsChanged;

	public enum EnergyRecoverType {
		WhatsAppInvite,
		FacebookLogin,
		FacebookInvite,
		NativeShareInvite,
		InApp,
		VideoAd,
		SuccessfulInvite
	}

	public static EnergyController Instance;
	/// <summary>
	/// The default maximum is three; a Facebook login raises it to
	/// maxActiveEnergySlotsWithFacebook.
	/// </summary>
	int maxActiveEnergySlots = 3;
	int activeEnergySlots = 3;
	/// <summary>
	/// False for pro players and after an in-app purchase. While false, HasEnoughEnergy returns
	/// true and rounds cost nothing.
	/// </summary>
	bool useEnergySystem;

	const int maxActiveEnergySlotsWithFacebook = 4;

	private int fullRecoverEnergyDurationInSeconds = 600;

	/// <summary>
	/// Timer state: the length in seconds of the current recovery and the Time.time at which it
	/// started. Update compares them every frame while isRecoverEnergyActive is set.
	/// </summary>
	int currentRecoverEnergyDurationInSeconds;
	float startRecoverEnergyTime;
	bool isRecoverEnergyActive;

	/// <summary>
	/// Drives CanShowInviteButtons; it is cleared by an invite reward and set again by LoadValues.
	/// </summary>
	bool isRecoverEnergyByInviteActive;

	/// <summary>
	/// Adds slots up to the maximum, so 2 + 3 with a maximum of 3 gives 3. Passing false for
	/// checkToRecoverEnergy lets the caller start its own timer instead of one with the default
	/// slot duration, as LoadValues does.
	/// </summary>
	public void AddEnergy(int energyCountToAdd, bool checkToRecoverEnergy = true, bool shortSound = true){
		activeEnergySlots = Mathf.Min (activeEnergySlots + energyCountToAdd, maxActiveEnergySlots);
		if (shortSound) {
			SoundController.Instance.PlaySound(SoundController.SoundType.AddEnergyShort);
		}

		if (OnEnergySlotsChanged != null){
			OnEnergySlotsChanged();
		}

		if (checkToRecoverEnergy){
			CheckToRecoverEnergy(BalancingController.Instance.RecoverEnergySlotDurationInSeconds);
		}
	}

	/// <summary>
	/// Never goes below zero, and starts the recovery timer if none is running.
	/// </summary>
	public void RemoveEnergy(){
		activeEnergySlots = Mathf.Max (0, activeEnergySlots - 1);

		if (OnEnergySlotsChanged != null){
			OnEnergySlotsChanged();
		}
		
		CheckToRecoverEnergy(BalancingController.Instance.RecoverEnergySlotDurationInSeconds);
	}

	/// <summary>
	/// Must run before HasEnoughEnergy can be relied on, since useEnergySystem only becomes true
	/// here. Pro players return before any saved values or timers are touched.
	/// </summary>
	public void LoadValues(){
		if (IAPController.Instance.PlayerHasProVersion){
			useEnergySystem = false;
			return;
		}
		else{
			useEnergySystem = true;
		}
		
		isRecoverEnergyActive = false;
		
		string energySystemValues = PlayerPrefs.GetString("energy_system", string.Empty);
		
		// Without a saved time the player counts as away for zero seconds, so nothing is credited.
		DateTime lastSaveTime = DateTime.Now;
		int lastRecoveredDurationInSeconds = 0;
		
		if (!string.IsNullOrEmpty(energySystemValues)){
			JSONObject energySystemJson = new JSONObject(energySystemValues);
			
			JSONObject maxSlotsJson = energySystemJson.GetField("energy_max_slots");
			
			if (maxSlotsJson != null){
				maxActiveEnergySlots = (int)(maxSlotsJson.n);
				
				// A stored maximum of 5 is read as 3, and one of 6 as the Facebook maximum.
				if (maxActiveEnergySlots == 5){
					maxActiveEnergySlots = 3;
				}
				
				if (maxActiveEnergySlots == 6){
					maxActiveEnergySlots = maxActiveEnergySlotsWithFacebook;
				}
			}
			else{
				maxActiveEnergySlots = 3;
			}
			
			JSONObject activeSlotsJson = energySystemJson.GetField("energy_active_slots");
			
			if (activeSlotsJson != null){
				activeEnergySlots = (int)(activeSlotsJson.n);
			}
			else{
				activeEnergySlots = maxActiveEnergySlots;
			}
			
			JSONObject lastRecoveredDurationJson = energySystemJson.GetField("energy_last_recovered_duration");
			
			if (lastRecoveredDurationJson != null){
				lastRecoveredDurationInSeconds = (int)(lastRecoveredDurationJson.n);
			}
			
			JSONObject lastSaveTimeJson = energySystemJson.GetField("energy_last_save_time");
			
			if (lastSaveTimeJson != null){
				// The save time is stored as DateTime ticks in a string, matching what SaveValues
				// writes.
				lastSaveTime = new DateTime(long.Parse(lastSaveTimeJson.str));
			}
		}
		
		if (HasEnergyToBeRecover()){
			// Counts whole slots earned while away. With a 600-second slot duration and 1500
			// seconds away this is 2, and the 300 seconds left over shorten the next timer to 300.
			int amountOfRecoveredEnergySlotsAfterLoad = GetAmountOfRecoveredEnergySlotsAfterLoad(lastSaveTime);
			
			if (amountOfRecoveredEnergySlotsAfterLoad > 0){
				// checkToRecoverEnergy is false so the default timer does not start; the shortened
				// timer below takes its place.
				AddEnergy(amountOfRecoveredEnergySlotsAfterLoad, false);
				
				if (HasEnergyToBeRecover()){
					int newRecoverEnergyDurationAfterLoadInSeconds = GetNewRecoverEnergyDurationAfterLoadInSeconds(amountOfRecoveredEnergySlotsAfterLoad, lastSaveTime);
					
					StartToRecoverEnergy(newRecoverEnergyDurationAfterLoadInSeconds);
				}
			}
			else{
				// Away for less than one slot: the saved remaining time shrinks by the time away,
				// so 400 saved and 100 away leaves 300. A clock set backwards gives a negative
				// away time, and the clamp caps the result at one slot duration.
				int recoverEnergyDuration = (lastRecoveredDurationInSeconds - GetDurationTimePlayerWasAwayInSeconds(lastSaveTime));
				
				recoverEnergyDuration = Mathf.Clamp(recoverEnergyDuration, 0, BalancingController.Instance.RecoverEnergySlotDurationInSeconds);
				
				StartToRecoverEnergy(recoverEnergyDuration);
			}
		}

		// Invite buttons become available again after every load for players using the energy
		// system.
		isRecoverEnergyByInviteActive = true;
	}

	public void SaveValues(){
		JSONObject energySystemJson = new JSONObject(JSONObject.Type.OBJECT);
		energySystemJson.AddField("energy_max_slots", maxActiveEnergySlots);
		energySystemJson.AddField("energy_active_slots", activeEnergySlots);
		
		if (isRecoverEnergyActive){
			// Stores the seconds still left on the running timer, so LoadValues can subtract the
			// time away from it.
			energySystemJson.AddField("energy_last_recovered_duration", (int)(currentRecoverEnergyDurationInSeconds - (Time.time - startRecoverEnergyTime)));
		}
		else{
			energySystemJson.AddField("energy_last_recovered_seconds", 0);
		}
		
		energySystemJson.AddField("energy_last_save_time", System.DateTime.Now.Ticks.ToString());
		PlayerPrefs.SetString("energy_system", energySystemJson.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Unsuccessful attempts grant nothing.
	/// </summary>
	public void SetEnergyRecoverReward(EnergyRecoverType energyRecoverType, bool successful){
		if (!successful){
			return;
		}
		
		switch (energyRecoverType){
			case EnergyRecoverType.WhatsAppInvite:
			case EnergyRecoverType.FacebookInvite:
			case EnergyRecoverType.NativeShareInvite:
			
				GuiController.Instance.OpenMainMenuScreen();
				isRecoverEnergyByInviteActive = false;
				
				// Cancelling first keeps only one delayed slot pending, however many invites are
				// sent within 30 seconds. Invoke finds the method by name, so AddEnergyAfterDelay
				// must keep that name.
				CancelInvoke("AddEnergyAfterDelay");
				Invoke("AddEnergyAfterDelay", 30f);
	
				break;
			case EnergyRecoverType.SuccessfulInvite:
				AddEnergy(maxActiveEnergySlots, false);
				break;
			case EnergyRecoverType.FacebookLogin:
				if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.FacebookConnect){
					GuiController.Instance.OpenMainMenuScreen();
				}
				
				// The slot is unlocked before filling, so AddEnergy clamps to the raised maximum.
				UnlockFacebookEnergySlot();
				AddEnergy(maxActiveEnergySlots, false);
				break;
			case EnergyRecoverType.InApp:
				GuiController.Instance.OpenMainMenuScreen();
				AddEnergy(maxActiveEnergySlots, false);
				// After a purchase the system stays off until LoadValues runs again.
				useEnergySystem = false;
				break;
			case EnergyRecoverType.VideoAd:
				GuiController.Instance.OpenMainMenuScreen();
				// Unlike invites, no pending call is cancelled here, so each successful ad
				// schedules its own slot.
				Invoke("AddEnergyAfterDelay", 1.5f);
				break;
		}
	}

	public int GetActiveEnergySlots(){
		return activeEnergySlots;
	}

	public int GetMaxEnergySlots(){
		return maxActiveEnergySlots;
	}
	
	/// <summary>
	/// Seconds left on the current timer; only meaningful while a recovery is running.
	/// </summary>
	public int GetCurrentRecoverEnergyDurationInSeconds(){
		return (currentRecoverEnergyDurationInSeconds - (int)(Time.time - startRecoverEnergyTime));
	}

	public bool HasEnoughEnergy(){
		if (!useEnergySystem){
			return true;
		}
		
		return (activeEnergySlots > 0);
	}

	public int GetFullRecoverEnergyDurationInSeconds(){
		return BalancingController.Instance.RecoverEnergySlotDurationInSeconds;
	}

	/// <summary>
	/// Same test as HasEnergyToBeRecover, exposed for other scripts.
	/// </summary>
	public bool HasToRecoverEnergy(){
		return (maxActiveEnergySlots != activeEnergySlots);
	}

	public bool CanShowInviteButtons(){
		return isRecoverEnergyByInviteActive;
	}

	void Awake(){
		Instance = this;
	}

	void OnEnable(){
		FacebookController.OnFacebookLoginCompleted += HandleOnFacebookLoginCompleted;
		GameController.OnInvestOneEnergy += HandleOnInvestOneEnergy;
	}

	void OnDisable(){
		FacebookController.OnFacebookLoginCompleted -= HandleOnFacebookLoginCompleted;
		GameController.OnInvestOneEnergy -= HandleOnInvestOneEnergy;
	}

	// A round costs a slot only while the energy system is in use (not for pro players).
	void HandleOnInvestOneEnergy(){
		if (useEnergySystem){
			RemoveEnergy();
		}
	}

	/// <summary>
	/// When the timer expires it is stopped before AddEnergy(1), so the CheckToRecoverEnergy call
	/// inside AddEnergy can start the next timer if slots are still missing.
	/// </summary>
	void Update(){
		if (!isRecoverEnergyActive){
			return;
		}
		
		if (Time.time - startRecoverEnergyTime >= currentRecoverEnergyDurationInSeconds){
			isRecoverEnergyActive = false;
			
			AddEnergy(1);
			
			// The full-recovery event fires when all slots are full after this tick.
			if (!HasToRecoverEnergy() && OnAllEnergySlotsCompletlyRecovered != null){
				OnAllEnergySlotsCompletlyRecovered();
			}
		}
	}

	/// <summary>
	/// Raises the maximum and fills every slot at once. A maximum already at the Facebook value
	/// skips this. A running timer is left alone, and the slot it adds later is clamped away.
	/// </summary>
	void HandleOnFacebookLoginCompleted ()
	{
		DebugController.Log("maxActiveEnergySlots: " + maxActiveEnergySlots + " maxActiveEnergySlotsWithFacebook: " + maxActiveEnergySlotsWithFacebook + " logged in fb: " + FacebookController.Instance.IsLoggedInFacebook());
		if (maxActiveEnergySlots < maxActiveEnergySlotsWithFacebook && FacebookController.Instance.IsLoggedInFacebook()){
			UnlockFacebookEnergySlot();
			
			activeEnergySlots = maxActiveEnergySlotsWithFacebook;
			
			if (OnEnergySlotsChanged != null){
				OnEnergySlotsChanged();
			}
		}
	}
	
	/// <summary>
	/// Does nothing while a timer runs, so a further loss of energy neither restarts nor lengthens
	/// the current countdown.
	/// </summary>
	void CheckToRecoverEnergy(int recoverEnergyDuration){
		if (isRecoverEnergyActive){
			return;
		}
		
		if (HasEnergyToBeRecover()){
			StartToRecoverEnergy(recoverEnergyDuration);
		}
	}

	bool HasEnergyToBeRecover(){
		return (activeEnergySlots != maxActiveEnergySlots);
	}

	int GetAmountOfRecoveredEnergySlotsAfterLoad(DateTime lastSaveTime){
		int timeInSeconds = GetDurationTimePlayerWasAwayInSeconds(lastSaveTime);
		
		return (timeInSeconds / BalancingController.Instance.RecoverEnergySlotDurationInSeconds);
	}

	int GetNewRecoverEnergyDurationAfterLoadInSeconds(int amountOfRecoveredEnergySlotsAfterLoad, DateTime lastSaveTime){
		// The time left over after whole slots was already spent toward the next slot, so the new
		// timer gets the rest of a slot duration, clamped to 0..slot duration.
		int recoverTime = BalancingController.Instance.RecoverEnergySlotDurationInSeconds - (GetDurationTimePlayerWasAwayInSeconds(lastSaveTime) - BalancingController.Instance.RecoverEnergySlotDurationInSeconds * amountOfRecoveredEnergySlotsAfterLoad);
		
		recoverTime = Mathf.Clamp(recoverTime, 0, BalancingController.Instance.RecoverEnergySlotDurationInSeconds);
		
		return recoverTime;
	}
	
	/// <summary>
	/// Uses the wall clock, so changing the device time changes the result, which is negative if
	/// the clock was moved back.
	/// </summary>
	int GetDurationTimePlayerWasAwayInSeconds(DateTime lastSaveTime){
		return ((int)(DateTime.Now.Subtract(lastSaveTime).TotalSeconds));
	}
	
	void AddEnergyAfterDelay(){
		AddEnergy(1);
	}

	void UnlockFacebookEnergySlot(){
		maxActiveEnergySlots = maxActiveEnergySlotsWithFacebook;
	}
	
	/// <summary>
	/// Raises the change event so displays can pick up the new countdown.
	/// </summary>
	void StartToRecoverEnergy(int recoverEnergyDuration){
		currentRecoverEnergyDurationInSeconds = recoverEnergyDuration;
		startRecoverEnergyTime = Time.time;
		isRecoverEnergyActive = true;
		
		if (OnEnergySlotsChanged != null){
			OnEnergySlotsChanged();
		}
	}
}
