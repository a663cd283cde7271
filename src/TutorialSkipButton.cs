/*
 * Forwards a UI skip action to TutorialController's ActionSkipTutorialStep.
 */
using UnityEngine;

public class TutorialSkipButton : MonoBehaviour
{
    public void ActionSkipTutorial()
    {
        TutorialController.Instance.ActionSkipTutorialStep();
    }
}
