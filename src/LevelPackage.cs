/*
 * Drives one level-category card on the level overview screen. Each time it is enabled, it decides
 * whether the category is locked, can be unlocked now, or is playable, colours the card to match
 * and fires the matching Animator trigger. It then rebuilds the level buttons under levelContent
 * from LevelController. While enabled it listens for level-button clicks, which flip the card
 * between front and back, for unlocks of its own category, and for login completion, which
 * rebuilds the button list. Every animation goes through PlayAnimation, which clears the triggers
 * ResetTrigger knows before setting a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LevelPackage : MonoBehaviour 
{
	/// <summary>
	/// Which face of the card is showing. Rotate toggles it and picks the show or hide trigger from
	/// it, and Init resets it to Front.
	/// </summary>
	private enum PackageSide
	{
		Front = 0,
		Back
	}



	[SerializeField]
	private LevelButton levelButtonPrefab;

	[SerializeField] 
	private GameObject levelContent;

	[SerializeField]
	private GameObject playButtonPanel;

	[SerializeField]
	private GameObject targetPointPanel;

	[SerializeField]
	private Image previewImage;

	[SerializeField]
	private Image backgroundImage;

	[SerializeField]
	private Image backBackgroundImage;

	[SerializeField] 
	private Text targetPointText;

	[SerializeField] 
	private Text levelDoneCountText;

	[SerializeField] 
	private Text levelDoneCountBackText;

	[SerializeField]
	private Text titleText;

	/// <summary>
	/// Category this card represents, set per instance in the inspector. It is the key for every
	/// LevelController query and every colour lookup on the parent screen.
	/// </summary>
	[SerializeField]
	private LevelController.LevelCategory currentLevelCategory;

	/// <summary>
	/// Owning overview screen. It supplies the lock and unlock colours and the shared ButtonsLocked
	/// flag that blocks play while a match search is under way.
	/// </summary>
	[SerializeField]
	private LevelOverviewScreen parentScreen;



	private Animator animator;

	/// <summary>
	/// True once the category is unlocked, and always true for NewDawn. It chooses between the
	/// teaser popup and the match search, and between the locked and unlocked flip animations.
	/// </summary>
	private bool isCurrentCategoryUnlocked;

	/// <summary>
	/// Trigger replayed by PlayLastTrigger after a shake; it stays empty until Shake sets it.
	/// </summary>
	private string lastTrigger;

	/// <summary>
	/// Scratch values reused on every iteration of the SetLevelButtons loop.
	/// </summary>
	private LevelButton tmpLevelButton;

	private Vector3 tmpLevelButtonPos;

	private PackageSide currentPackageSide;



	/// <summary>
	/// Ignored while the player is already in the play room or while the parent screen has its
	/// buttons locked. A locked category logs an analytics event and shows a teaser popup with the
	/// rank that matches the category's points. Otherwise the parent's buttons are locked so a
	/// second click cannot start another search, and a match search begins.
	/// </summary>
	public void ActionOnPlayClick()
	{
		if (GameState.Instance.CurrentGameScreen == GameState.GameScreen.PlayRoom)
		{
			return;
		}

        if (this.parentScreen.ButtonsLocked)
        {
            return;
        }
        
		if (!this.isCurrentCategoryUnlocked)
		{
			AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "NonUnlocked_" + this.currentLevelCategory, true);
			PopupController.Instance.ShowLevelOverviewRebounceProTeaserPopup(GameState.Instance.GetRankForScore(LevelController.Instance.GetPointsForLevelCategory(this.currentLevelCategory)));
            return;
		}

		AnalyticsController.Instance.LogEvent("LevelOverviewAction", "Action", "Play_" + this.currentLevelCategory, true);

		this.parentScreen.ButtonsLocked = true;

        GameState.Instance.CurrentGameLevelSelectionMode = GameState.GameLevelSelectionMode.ChangeDifficultyLevel;
        Level levelToLoad = LevelController.Instance.GetRandomLevelForCategory(this.currentLevelCategory);
        // Falls back to any random level when the category offers none.
        if (levelToLoad == null)
        {
            levelToLoad = LevelController.Instance.GetRandomLevel();
        }
        MultiplayerMatchController.Instance.SearchOpenMatch(levelToLoad, true);
	}

    /// <summary>
    /// Starts the timed reveal of a newly unlocked level; the sequence ends by deactivating this
    /// whole card.
    /// </summary>
    public void AnimateUnlockedLevel(int levelID)
    {
        this.StartCoroutine(this.AnimateLevelButton(levelID));
    }
    
	private void Awake()
	{
		this.animator = this.GetComponent<Animator>();
	}

	/// <summary>
	/// Init runs before the list is rebuilt so the unlock state is current. Init may itself call
	/// UnlockCategory, which also rebuilds the list.
	/// </summary>
	private void OnEnable()
	{
		this.Init();

		this.ClearLevelList();

		this.LoadLevelList();

        // These are static events, so each card must remove its handlers in OnDisable or disabled
        // cards would keep reacting.
        LevelOverviewScreen.OnLevelButtonClicked += HandleOnLevelButtonClicked;
		LevelController.OnUnlockCategory += HandleOnUnlockCategory;
        FacebookController.OnFacebookLoginCompleted += HandleOnFacebookLoginCompleted; 
	}

	private void OnDisable()
	{
		// Cancels any pending replay and clears old triggers before queueing the main-menu
		// trigger.
		this.ResetTrigger();

		this.animator.SetTrigger("StartMainMenu");

		LevelOverviewScreen.OnLevelButtonClicked -= HandleOnLevelButtonClicked;
		LevelController.OnUnlockCategory -= HandleOnUnlockCategory;
        FacebookController.OnFacebookLoginCompleted -= HandleOnFacebookLoginCompleted;
	}

    /// <summary>
    /// Every enabled card reacts to any level-button click, because the event carries no category.
    /// </summary>
    private void HandleOnLevelButtonClicked()
    {
        Rotate();
    }
    
    /// <summary>
    /// The unlock event goes to all cards; only the card whose category matches acts on it.
    /// </summary>
    private void HandleOnUnlockCategory(LevelController.LevelCategory levelCategory)
    {
        if (levelCategory == this.currentLevelCategory)
        {
            this.UnlockCategory();
        }
    }

    private void HandleOnFacebookLoginCompleted()
    {
        this.ReInitLevels();
    }
    
	/// <summary>
	/// Resets to the front face, works out the lock state, and applies the colours and start
	/// animation. It then sets the title tilt and the finished/total counters. NewDawn counts as
	/// unlocked whatever LevelController reports.
	/// </summary>
	private void Init()
	{
        this.currentPackageSide = PackageSide.Front;

        Rect rect = this.titleText.rectTransform.rect;

		this.isCurrentCategoryUnlocked = LevelController.Instance.IsLevelCategoryUnlocked(this.currentLevelCategory);

		if (this.currentLevelCategory == LevelController.LevelCategory.NewDawn)
		{
			this.isCurrentCategoryUnlocked = true;
		}

		if (!this.isCurrentCategoryUnlocked)
		{
            int targetRankNumber = GameState.Instance.GetRankForScore(LevelController.Instance.GetPointsForLevelCategory(this.currentLevelCategory));         
            targetPointText.text = targetRankNumber.ToString();
            titleText.color = Color.white;
			backgroundImage.color = this.parentScreen.GetBackgroundLockColor(this.currentLevelCategory);
            backBackgroundImage.color = this.parentScreen.GetBackgroundLockColor(this.currentLevelCategory);
            // Alpha 70 dims the preview on locked cards; unlocked cards use 170.
            previewImage.color = new Color32(255, 255, 255, 70);
            
            // If this locked category is the one LevelController names as next to unlock, it is
            // unlocked now with its animation instead of showing as locked. The cast compares the
            // enum's integer value with that index.
            if ((int)this.currentLevelCategory == LevelController.Instance.GetCategoryIndexToUnlock())
			{
				this.UnlockCategory();
			}
			else
			{
				this.StartCoroutine(PlayAnimation("StartLocked"));
			}
		}
		else
		{
			this.backgroundImage.color = this.parentScreen.GetBackgroundUnlockColor(this.currentLevelCategory);
            this.backBackgroundImage.color = this.parentScreen.GetBackgroundUnlockColor(this.currentLevelCategory);
            this.titleText.color = this.parentScreen.GetTitleUnlockColor(currentLevelCategory);
            this.previewImage.color = new Color32(255, 255, 255, 170);
            this.StartCoroutine(PlayAnimation("StartPlayable"));
		}

		switch (this.currentLevelCategory)
		{
			case LevelController.LevelCategory.NewDawn:
				rect.size = new Vector2(-7, -20);
                rect.height = 60;
				
			break;

			case LevelController.LevelCategory.EndlessPaths:
				rect.size = new Vector2(10, -35);
                rect.height = 60;
                
			break;

			case LevelController.LevelCategory.Sunset:
				if (LocalizationManager.CurrentLanguage == "German")
				{
					rect.size = new Vector2(1, -41);
                    rect.height = 60;
				}
				else
				{
					rect.size = new Vector2(-5, -40);
                    rect.height = 60;
				}

			break;

			case LevelController.LevelCategory.TheAncientCube:
				if (LocalizationManager.CurrentLanguage == "German")
				{
					rect.size = new Vector2(8, -32);
                    rect.height = 60;
				}
				else
				{
					rect.size = new Vector2(8, -33);
                    rect.height = 60;
				}

			break;

			case LevelController.LevelCategory.DarkestNight:
				if (LocalizationManager.CurrentLanguage == "German")
				{
					rect.size = new Vector2(-20, -35);
                    rect.height = 60;
				}
				else
				{
					rect.size = new Vector2(-20, -35);
                    rect.height = 60;
				}

            break;
        }

        Vector3 eulerAngle = this.titleText.rectTransform.localEulerAngles;
        // The float cast keeps the ratio fractional: a 1080 by 1920 landscape screen gives 0.5625
        // instead of 0. Whatever Helpers.FXLinear returns, the clamp keeps the tilt between 29 and
        // 44 degrees.
        eulerAngle.z = Mathf.Clamp(Helpers.FXLinear((float)Screen.height / Screen.width, 0.56f, 0.75f, 29f, 44f, false), 29f, 44f);
        this.titleText.rectTransform.localEulerAngles = eulerAngle;
        
        // Both faces show finished over total for the category, for example 3/12.
        this.levelDoneCountText.text = LevelController.Instance.GetFinishedLevelCountOfCategory(this.currentLevelCategory) + "/" + LevelController.Instance.GetLevelCountOfCategory(this.currentLevelCategory);
        this.levelDoneCountBackText.text = LevelController.Instance.GetFinishedLevelCountOfCategory(this.currentLevelCategory) + "/" + LevelController.Instance.GetLevelCountOfCategory(this.currentLevelCategory);
	}

	/// <summary>
	/// Clears the known triggers first and sets the new one only at the end of the frame, so a
	/// trigger left over from an earlier call cannot fire alongside it.
	/// </summary>
	private IEnumerator PlayAnimation(string animationTrigger)
	{
		this.ResetTrigger();

		yield return new WaitForEndOfFrame();

		this.animator.SetTrigger(animationTrigger);
	}

	/// <summary>
	/// Also cancels a pending PlayLastTrigger so a shake replay cannot override a newer animation.
	/// Any new trigger name used on this Animator must be added here, or it can stay set.
	/// </summary>
	private void ResetTrigger()
	{
		this.CancelInvoke("PlayLastTrigger");

		this.animator.ResetTrigger("StartPlayable");
		this.animator.ResetTrigger("StartShowLevelLocked");
		this.animator.ResetTrigger("StartShowLevelUnlocked");
		this.animator.ResetTrigger("StartHideLevelLocked");
		this.animator.ResetTrigger("StartHideLevelUnlocked");
		this.animator.ResetTrigger("StartMainMenu");
		this.animator.ResetTrigger("StartLocked");
		this.animator.ResetTrigger("StartUnlocked");
		this.animator.ResetTrigger("StartShakeFront");
		this.animator.ResetTrigger("StartShakeBack");
	}

	/// <summary>
	/// Plays the unlock animation, tells LevelController to unlock, and marks this card playable.
	/// It then plays the sound, recolours the card and rebuilds the button list.
	/// </summary>
	private void UnlockCategory()
	{
		this.StartCoroutine(PlayAnimation("StartUnlocked"));

		LevelController.Instance.UnlockCategory();

		this.isCurrentCategoryUnlocked = true;

		SoundController.Instance.PlaySound(SoundController.SoundType.UnlockCategory, Vector3.zero);

        this.backgroundImage.color = this.parentScreen.GetBackgroundUnlockColor(this.currentLevelCategory);
        this.backBackgroundImage.color = this.parentScreen.GetBackgroundUnlockColor(this.currentLevelCategory);
        this.titleText.color = this.parentScreen.GetTitleUnlockColor(this.currentLevelCategory);

        this.ReInitLevels();
		
        // Clears the triggers one second later so none stays set after the unlock animation.
        this.Invoke("ResetTrigger", 1);
	}

    private void ReInitLevels()
    {
        this.ClearLevelList();

        this.LoadLevelList();
    }
    
	/// <summary>
	/// Destroy takes effect at the end of the frame, so the old buttons still exist while
	/// LoadLevelList adds new ones in the same frame.
	/// </summary>
	private void ClearLevelList()
	{
		foreach (Transform child in this.levelContent.transform)
		{
			Destroy(child.gameObject);
		}
	}

	private void LoadLevelList()
	{
		this.SetLevelButtons(LevelController.Instance.GetLevelListByCategory(this.currentLevelCategory));
	}

	/// <summary>
	/// Each level gets a prefab instance initialised with its level and its index in the list.
	/// SetParent keeps world values, so z position, scale and rotation are reset afterwards to fit
	/// the button into the layout.
	/// </summary>
	private void SetLevelButtons(List<Level> levels)
	{
		for (int i = 0; i < levels.Count; i++)
		{
			this.tmpLevelButton = Instantiate(this.levelButtonPrefab);
			this.tmpLevelButton.InitNew(levels[i], i);
			this.tmpLevelButton.transform.SetParent(this.levelContent.transform);

            this.tmpLevelButtonPos = this.tmpLevelButton.transform.localPosition;
            this.tmpLevelButtonPos.z = 0;
			
			this.tmpLevelButton.transform.localPosition = this.tmpLevelButtonPos;
			this.tmpLevelButton.transform.localScale = Vector3.one;
			this.tmpLevelButton.transform.localEulerAngles = Vector3.zero;
		}
	}

    /// <summary>
    /// Timed reveal: clears StartIdle, plays StartAppear after 0.2 s, and flips to the unlocked
    /// back face one second later. After another 0.5 s it animates each button whose LevelID
    /// matches, and after a further 1.5 s it deactivates the card, about 3.2 s in all. Deactivation
    /// runs OnDisable, which queues StartMainMenu and unsubscribes.
    /// </summary>
    private IEnumerator AnimateLevelButton(int levelID)
    {
        this.animator.ResetTrigger("StartIdle");

        yield return new WaitForSeconds(0.2f);

        this.animator.SetTrigger("StartAppear");

        yield return new WaitForSeconds(1f);

        this.StartCoroutine(this.PlayAnimation("StartShowLevelUnlocked"));

        yield return new WaitForSeconds(0.5f);

        LevelButton[] levelButtons = this.levelContent.GetComponentsInChildren<LevelButton>();
        for (int i = 0; i < levelButtons.Length; i++)
        {
            if (levelID == levelButtons[i].GetComponent<LevelButton>().LevelID)
            {
                levelButtons[i].Animate();
            }
        }
        
        yield return new WaitForSeconds(1.5f);
        
        this.gameObject.SetActive(false);
    }
    
	/// <summary>
	/// The front face moves to the level list with the locked or unlocked variant, and the back
	/// face hides it again. The side flag is updated right after the trigger is queued.
	/// </summary>
	private void Rotate()
	{
		if (this.currentPackageSide == PackageSide.Front)
		{
			if (this.isCurrentCategoryUnlocked)
			{
				this.StartCoroutine(PlayAnimation("StartShowLevelUnlocked"));
			}
			else
			{
                this.StartCoroutine(PlayAnimation("StartShowLevelLocked"));
            }
            
            this.currentPackageSide = PackageSide.Back;
		}
		else
		{
			if (this.isCurrentCategoryUnlocked)
			{
				this.StartCoroutine(PlayAnimation("StartHideLevelUnlocked"));
			}
			else
			{
				this.StartCoroutine(PlayAnimation("StartHideLevelLocked"));
            }
            
            this.currentPackageSide = PackageSide.Front;
		}
	}

	/// <summary>
	/// Does nothing while the parent's buttons are locked. On the front it shakes and schedules a
	/// return to StartLocked one second later; on the back it only shakes.
	/// </summary>
	private void Shake()
	{
        if (this.parentScreen.ButtonsLocked)
        {
            return;
        }
        
        if (this.currentPackageSide == PackageSide.Front)
		{
			this.animator.SetTrigger("StartShakeFront");
			this.lastTrigger = "StartLocked";
            
            this.Invoke("PlayLastTrigger", 1f);
		}
		else
		{
			this.animator.SetTrigger("StartShakeBack");
        }
	}

    /// <summary>
    /// Skipped when no trigger has been recorded. ResetTrigger cancels this call if another
    /// animation starts first.
    /// </summary>
    private void PlayLastTrigger()
    {
        if (!string.IsNullOrEmpty(this.lastTrigger))
        {
            this.StartCoroutine(PlayAnimation(this.lastTrigger));
        }
    }
}
