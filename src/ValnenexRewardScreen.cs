/*
 * Each time the screen is enabled, fills the reward description from a localized template. It
 * substitutes the required points and the credit reward, with a plus sign, from
 * ServerCommunicationController. Claiming the reward just opens the main menu.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class ValnenexRewardScreen : MonoBehaviour
{
	[SerializeField]
	private Text valnenexRewardDescription;

	public void ActionOnGetValnenexReward()
	{
        GuiController.Instance.OpenMainMenuScreen();
	}

	private void OnEnable()
	{
		int requiredPoints = ServerCommunicationController.Instance.GetValnenexRewardRequirements();
		int moreCredits = ServerCommunicationController.Instance.GetValnenexRewardCredits();
		string desc = ScriptLocalization.Get("ValnenexReward.Description");
		desc = desc.Replace("[LOVOOPOINTS]", requiredPoints.ToString());
        desc = desc.Replace("[LOVOOREWARD]", "+" + moreCredits.ToString());
        this.valnenexRewardDescription.text = desc;
	}
}
