/*
 * Draws the player's energy: a counter, regular slot images, one extra slot and an optional
 * recovery time bar. The extra slot is a Facebook placeholder or a bonus slot. On enable it
 * publishes slot positions to GuiController and hides itself for pro players. Otherwise it draws
 * the slots without animation, fades in if it has a canvas group, and subscribes to
 * EnergyController events. Later changes redraw with a pop animation on each newly filled slot and
 * a removal effect on the slot just emptied. lastActiveEnergySlots keeps the previous count so a
 * redraw can tell gained slots from lost ones.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// This class represent the energy bar.
/// </summary>
public class EnergyBar : MonoBehaviour
{
	[SerializeField]
	private RectTransform energyBackgroundRectTransform;
	[SerializeField]
	private Image energySlotCounterBackgroundImage;
	[SerializeField]
	private Sprite energySlotCounterBackgroundEmptySprite;
	[SerializeField]
	private Sprite energySlotCounterBackgroundNotEmptySprite;
	[SerializeField]
	private Text energyActiveSlotCounterText;
	[SerializeField]
	private GameObject energyTimeBar;
	[SerializeField]
	private Image[] energySlots;
	[SerializeField]
	private Image facebookEnergySlot;
	[SerializeField]
	private Sprite energySlotEmptySprite;
	[SerializeField]
	private Sprite energySlotFullSprite;
	[SerializeField]
	private Sprite energySlotFacebookSprite;
	[SerializeField]
	private CanvasGroup canvasGroup;
	[SerializeField]
	private bool useFadeInOutEffect;

	/// <summary>
	/// Reset to 0 on enable, so the first, unanimated draw spawns no removal effect.
	/// InitEnergySlots compares against it to choose which slots animate.
	/// </summary>
	private int lastActiveEnergySlots;
	private GameObject addEnergyFx;
	private GameObject removeEnergyFx;
	private GameObject emptyEnergyFx;

	/// <summary>
	/// Logs the current slot count and preloads a level when clicked from the result screen. It
	/// then opens the game breaker screen.
	/// </summary>
	public void ActionOnEnergyBarClicked()
	{
		AnalyticsController.Instance.LogEvent("OnEnergyBarClicked", "CurrentEnergy", EnergyController.Instance.GetActiveEnergySlots().ToString());

		if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.Result) {
			LevelController.Instance.PreLoadLevel();
		}

		GuiController.Instance.OpenGameBreakerScreen();
	}

	public void Hide()
	{
		// Stops any running fade-in or slot pop before fading out; FadeOut deactivates the bar at
		// its end.
		StopAllCoroutines();
		StartCoroutine(FadeOut());
	}

	private void OnEnable()
	{
		// Clears leftover empty-energy effects and publishes slot positions, even when the bar is
		// then hidden for pro players.
		DestroyEmptyEnergyFx();
		SetSlotPositions();
		// Returning here also skips the event subscriptions below.
		if (IAPController.Instance.PlayerHasProVersion) {
			gameObject.SetActive(false);
			return;
		}
		StopAllCoroutines();
		lastActiveEnergySlots = 0;
		InitEnergySlots(false);
		SetTimeBar();
		// Without a canvas group the bar appears at once, with no fade.
		if (canvasGroup != null) {
			SetCanvasGroupAlpha(0.0f);
			StartCoroutine(FadeIn());
		}

		EnergyController.OnEnergySlotsChanged += HandleOnEnergySlotsChanged;
		EnergyController.OnAllEnergySlotsCompletlyRecovered += HandleOnAllEnergySlotsCompletlyRecovered;
	}

	private void OnDisable()
	{
		EnergyController.OnEnergySlotsChanged -= HandleOnEnergySlotsChanged;
		EnergyController.OnAllEnergySlotsCompletlyRecovered -= HandleOnAllEnergySlotsCompletlyRecovered;

		if (addEnergyFx) {
			Destroy(addEnergyFx);
		}

		if (removeEnergyFx) {
			Destroy(removeEnergyFx);
		}
	}

	private void HandleOnEnergySlotsChanged()
	{
		InitEnergySlots(true);
		SetTimeBar();
	}

	private void HandleOnAllEnergySlotsCompletlyRecovered()
	{
		// Hides the time bar without asking EnergyController again.
		SetTimeBar(false);
	}

	private void SetSlotPositions()
	{
		// Fills four positions: the first three regular slots, then the extra slot at index 3.
		// energySlots must hold at least three images.
		Vector3[] slotPositions = new Vector3[4];
		for (int i = 0; i < 3; i++) {
			slotPositions[i] = energySlots[i].transform.position;
		}
		slotPositions[3] = facebookEnergySlot.transform.position;

		GuiController.Instance.SetEnergySlotPositions(slotPositions);
	}

	private void SetTimeBar()
	{
		SetTimeBar(EnergyController.Instance.HasToRecoverEnergy());
	}

	private void SetTimeBar(bool showTimeBar)
	{
		// The time bar is never shown in the play room, whatever the caller passes.
		if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.PlayRoom) {
			showTimeBar = false;
		}

		energyTimeBar.SetActive(showTimeBar);

		// energy bar background height
		if (energyBackgroundRectTransform == null) {
			return;
		}
		// Height stays unchanged on the game breaker and pro teaser screens. Elsewhere it is 110
		// with the time bar and 86 without.
		if (GameState.Instance.CurrentGameScreen != GameState.GameScreen.GameBreaker &&
		    GameState.Instance.CurrentGameScreen != GameState.GameScreen.ReBounceProTeaser) {
			if (showTimeBar) {
				energyBackgroundRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 110.0f);
			}
			else{
				energyBackgroundRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 86.0f);
			}
		}
	}

	private void SetSlotBarPosition()
	{
	}

	private void SetSlotBarPosition(bool withTimeBar)
	{
		var currentState = GameState.Instance.CurrentGameScreen;
		if (currentState == GameState.GameScreen.GameBreaker) {
			var pos = energyBackgroundRectTransform.anchoredPosition;
			if (withTimeBar) {
				pos.y = -10.0f;
			} else {
				pos.y = -22.0f;
			}
			energyBackgroundRectTransform.anchoredPosition = pos;
		}
	}

	private void InitEnergySlots(bool withEnergySlotAnimation)
	{
		var slots = EnergyController.Instance.GetActiveEnergySlots();
		var storedSlots = this.energySlots.Length;

		// activeEnergySlotCounter
		this.energyActiveSlotCounterText.text = slots.ToString();
		// Removes the previous empty-energy effect before a new one may be spawned below, so at
		// most one sits under the counter.
		DestroyEmptyEnergyFx();

		// At zero energy the counter gets the empty background plus an effect parented to the
		// counter text. DestroyEmptyEnergyFx later finds it there as a child.
		if (slots == 0) {
			this.energySlotCounterBackgroundImage.sprite = this.energySlotCounterBackgroundEmptySprite;
			this.emptyEnergyFx = Instantiate(FxController.Instance.EmptyEnergyFxResource, this.energyActiveSlotCounterText.transform.position, FxController.Instance.EmptyEnergyFxResource.transform.rotation);
			this.emptyEnergyFx.transform.SetParent(this.energyActiveSlotCounterText.transform);
			this.emptyEnergyFx.transform.localScale = Vector3.one;
			this.emptyEnergyFx.transform.localPosition = Vector3.zero;
		} else {
			this.energySlotCounterBackgroundImage.sprite = this.energySlotCounterBackgroundNotEmptySprite;
		}

		for (int i = 0; i < storedSlots; i++) {
			this.energySlots[i].transform.localScale = Vector3.one;
			if (i < slots) {
				// A filled slot pops only in an animated redraw, and only when its 1-based number
				// exceeds the last count. Going from 1 to 3 pops slots 2 and 3 (indices 1 and 2)
				// and sets slot 1 directly.
				if (withEnergySlotAnimation && (i + 1) > this.lastActiveEnergySlots) {
					StartCoroutine(PlayScaleTweenAnimation(this.energySlots[i].gameObject, this.energySlots[i]));
				}
				else {
					SetEnergySlotSprite(this.energySlots[i], this.energySlotFullSprite);
				}
			}
			else {
				// The removal effect goes only on the previously last filled slot. Dropping from 3
				// to 1 puts it on slot 3 (index 2), while slot 2 just turns empty.
				if ((i + 1) == this.lastActiveEnergySlots) {
					this.removeEnergyFx = Instantiate(FxController.Instance.RemoveEnergyFxResource, this.energySlots[i].transform.position, FxController.Instance.RemoveEnergyFxResource.transform.rotation);
					this.removeEnergyFx.transform.SetParent(this.energySlotCounterBackgroundImage.transform);
					this.removeEnergyFx.transform.localScale = Vector3.one;
				}
				SetEnergySlotSprite(this.energySlots[i], this.energySlotEmptySprite);
			}
		}

		var maxEnergySlots = EnergyController.Instance.GetMaxEnergySlots();
		// When the maximum exceeds the regular slots, the extra image is a bonus slot filled only
		// at the maximum. Otherwise it shows the Facebook sprite.
		if (storedSlots < maxEnergySlots)
		{
			if (slots == maxEnergySlots) {
				if (withEnergySlotAnimation) {
					StartCoroutine(PlayScaleTweenAnimation(this.facebookEnergySlot.gameObject, this.facebookEnergySlot));
				} else {
					SetEnergySlotSprite(this.facebookEnergySlot, this.energySlotFullSprite);
				}
			}
			else {
				// The bonus slot gets the removal effect when the previous count was exactly 4.
				if (this.lastActiveEnergySlots == 4) {
					this.removeEnergyFx = Instantiate(FxController.Instance.RemoveEnergyFxResource, this.facebookEnergySlot.transform.position, FxController.Instance.RemoveEnergyFxResource.transform.rotation);
					this.removeEnergyFx.transform.SetParent(this.energySlotCounterBackgroundImage.transform);
					this.removeEnergyFx.transform.localScale = Vector3.one;
				}
				SetEnergySlotSprite(this.facebookEnergySlot, this.energySlotEmptySprite);
			}
		}
		else
		{
			SetEnergySlotSprite(this.facebookEnergySlot, this.energySlotFacebookSprite);
		}

		// Saved after drawing, so the next redraw compares against this count.
		this.lastActiveEnergySlots = slots;
	}

	private void SetEnergySlotSprite(Image energySlot, Sprite energySlotSprite)
	{
		energySlot.sprite = energySlotSprite;
	}

	/// <summary>
	/// Pops a slot in. It shrinks the slot to near zero, sets the full sprite and scales it to 1
	/// over 0.2 seconds with an overshooting ease. After the wait it stops the tween and forces
	/// scale 1, so the slot ends at its exact size.
	/// </summary>
	private IEnumerator PlayScaleTweenAnimation(GameObject energySlot, Image energySlotImage)
	{
		//first reset saved delta value or it will not be able to scale now in iTween
		iTween.Stop(energySlot);
		yield return new WaitForEndOfFrame();

		//reset the scale
		energySlot.transform.localScale = Vector3.one * 0.001f;
		SetEnergySlotSprite(energySlotImage, energySlotFullSprite);
		iTween.ScaleTo(energySlot, iTween.Hash("scale", Vector3.one , "time", 0.2f, "easetype", iTween.EaseType.easeOutBack));
		// Kept in addEnergyFx so OnDisable can destroy it.
		this.addEnergyFx = Instantiate(FxController.Instance.AddEnergyFxResource, energySlot.transform.position, FxController.Instance.AddEnergyFxResource.transform.rotation);

		yield return new WaitForSeconds(0.2f);
		iTween.Stop(energySlot);
		yield return new WaitForEndOfFrame();

		energySlot.transform.localScale = Vector3.one;
	}

	private void DestroyEmptyEnergyFx()
	{
		// Destroys every child of the counter text, which is where the empty-energy effect is
		// parented.
		foreach (Transform child in this.energyActiveSlotCounterText.transform) {
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Waits 0.1 s, then tweens alpha to 0 over 0.2 s through SetCanvasGroupAlpha. It then
	/// deactivates the bar, which runs OnDisable.
	/// </summary>
	private IEnumerator FadeOut()
	{
		iTween.Stop(gameObject);
		yield return new WaitForSeconds(0.1f);
		// A bar without a canvas group has nothing to fade and is only deactivated.
		if (canvasGroup != null) {
			iTween.ValueTo(gameObject, iTween.Hash("from", canvasGroup.alpha, "to", 0.0f, "time", 0.2f, "onupdate", "SetCanvasGroupAlpha", "onupdatetarget", gameObject));
		}
		DestroyEmptyEnergyFx();
		yield return new WaitForSeconds(0.2f);
		iTween.Stop(gameObject);
		gameObject.SetActive(false);
	}

	private IEnumerator FadeIn()
	{
		iTween.Stop(gameObject);
		yield return new WaitForSeconds(0.1f);
		// FadeIn is only started when canvasGroup is set, so canvasGroup is not checked here.
		iTween.ValueTo(gameObject, iTween.Hash("from", canvasGroup.alpha, "to", 1.0f, "time", 0.2f, "onupdate", "SetCanvasGroupAlpha", "onupdatetarget", gameObject));
		yield return new WaitForSeconds(0.2f);
		iTween.Stop(gameObject);
	}

	/// <summary>
	/// iTween calls this by name through onupdate, so renaming it breaks both fades.
	/// </summary>
	private void SetCanvasGroupAlpha(float value)
	{
		canvasGroup.alpha = value;
	}
}
