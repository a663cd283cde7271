/*
 * Returns from the pro-user feedback popup to the main menu.
 */
using UnityEngine;

public class InAppPurchaseFeedbackScreen : MonoBehaviour
{
    public void ActionOnOkClick()
    {
        GuiController.Instance.OpenMainMenuScreen();
    }
}
