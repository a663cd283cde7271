/*
 * Sets a difficulty button's locked or unlocked look, its interactability and an Animator state
 * each time it is enabled. Easy is always open. Medium and Hard open only once EndlessPaths is
 * unlocked and more than six levels of that difficulty are finished; otherwise the button shows
 * locked and idles.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LockOrUnlockDifficultyButton : MonoBehaviour
{
	[SerializeField]
    private Animator animator;
    
	[SerializeField]
	private LevelController.LevelDifficulty difficulty;

	[SerializeField]
	private GameObject Locked;

	[SerializeField]
	private GameObject Unlocked;

	private void OnEnable()
	{
		// Starts from a neutral state, with both markers hidden and the button disabled, so each
		// branch only turns on what applies.
		this.Locked.SetActive(false);
        this.Unlocked.SetActive(false);
		this.GetComponent<Button>().interactable = false;

		if (this.difficulty == LevelController.LevelDifficulty.Easy)
		{
			this.Locked.SetActive(false);
            this.Unlocked.SetActive(true);
			this.GetComponent<Button>().interactable = true;

            // The animator is optional; every trigger call checks it for null first.
            if (this.animator != null)
            {
                this.animator.SetTrigger("StartStarter");
            }
            
            return;
		}

		bool isEndlessPathsUnlocked = LevelController.Instance.IsLevelCategoryUnlocked(LevelController.LevelCategory.EndlessPaths);
		if (isEndlessPathsUnlocked)
		{
			int finishedMediumCount = LevelController.Instance.GetFinishedLevelCountByDifficulty(LevelController.LevelDifficulty.Medium);
			int finishedHardCount = LevelController.Instance.GetFinishedLevelCountByDifficulty(LevelController.LevelDifficulty.Hard); 
            
            // The threshold is strict: 7 finished Medium levels open Medium, but 6 do not. Each
            // difficulty checks only its own count.
            if (this.difficulty == LevelController.LevelDifficulty.Medium && finishedMediumCount > 6)
			{
				this.Unlocked.SetActive(true);
				this.GetComponent<Button>().interactable = true;
                
                if (this.animator != null)
                {
                    this.animator.SetTrigger("StartPro");
                }
            }
			else if (this.difficulty == LevelController.LevelDifficulty.Hard && finishedHardCount > 6)
			{
				this.Unlocked.SetActive(true);
				this.GetComponent<Button>().interactable = true;
                
                if (this.animator != null)
                {
                    this.animator.SetTrigger("StartLegend");
                }
            }
			else
			{
				this.PlayIdle();
			}
		}
		else
		{
			this.PlayIdle();
		}
	}

    private void PlayIdle()
    {
        this.Locked.SetActive(true);

        if (this.animator != null)
        {
            this.animator.SetTrigger("StartIdle");
        }
    }
}
