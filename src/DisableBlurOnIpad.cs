/*
 * On an iPad, detected by the device model string, Awake turns off the blur components on this
 * same GameObject and skips whichever of them is absent.
 */
using UnityEngine;
using  UnityStandardAssets.ImageEffects;

public class DisableBlurOnIpad : MonoBehaviour
{
    private void Awake()
    {
        if (SystemInfo.deviceModel.Contains("iPad"))
        {
            DisableBlur();
        }
    }

    private void DisableBlur()
    {
        var blurController = GetComponent<BlurController>();
        if (blurController)
            blurController.enabled = false;

        var blurOptimized = GetComponent<BlurOptimized>();
        if (blurOptimized)
            blurOptimized.enabled = false;
    }

}
