/*
 * Records whether three Android packages are installed, one public bool per package. Start
 * subscribes to AndroidNativeUtility.OnPackageCheckResult and then requests the three checks. Each
 * result arrives later in HandleOnPackageCheckResult, which sets the matching flag from
 * IsSucceeded. Until a result arrives a flag keeps its initial false, so a false value can also
 * mean the check is still pending.
 */
using UnityEngine;

public class AppPackageController : MonoBehaviour {

    public static AppPackageController Instance;

    /// <summary>
    /// Written by the check result handler; true only after a result reports success.
    /// </summary>
    public bool IsFacebookMessengerInstalled = false;
    public bool IsFacebookInstalled = false;
    public bool IsWhatsAppInstalled = false;

	// Use this for initialization
	void Awake () {
        Instance = this;
	
	}

    void Start()
    {
        // The handler is attached before the checks are requested, so no result can arrive without
        // a listener.
        AndroidNativeUtility.OnPackageCheckResult += HandleOnPackageCheckResult;

        SA_Singleton<AndroidNativeUtility>.instance.CheckIsPackageInstalled("com.facebook.orca");
        SA_Singleton<AndroidNativeUtility>.instance.CheckIsPackageInstalled("com.facebook.katana");
        SA_Singleton<AndroidNativeUtility>.instance.CheckIsPackageInstalled("com.whatsapp");
    }

    void OnDestroy()
    {
        // Removes the handler from the static event, which would otherwise keep calling into a
        // destroyed component.
        AndroidNativeUtility.OnPackageCheckResult -= HandleOnPackageCheckResult;
    }

    void HandleOnPackageCheckResult(AN_PackageCheckResult res)
    {
        // Results whose package name matches none of the three cases are ignored, so checks
        // requested elsewhere leave these flags alone.
        switch (res.packageName)
        {
            case "com.facebook.orca":
                if (res.IsSucceeded)
                {
                    IsFacebookMessengerInstalled = true;
                }
                else
                {
                    IsFacebookMessengerInstalled = false;
                }
                break;

            case "com.facebook.katana":
                if (res.IsSucceeded)
                {
                    IsFacebookInstalled = true;
                }
                else
                {
                    IsFacebookInstalled = false;
                }
                break;

            case "com.whatsapp":
                if (res.IsSucceeded)
                {
                    IsWhatsAppInstalled = true;
                }
                else
                {
                    IsWhatsAppInstalled = false;
                }
                break;
        }
    }

    void HandleOnUrlCheckResultAction(ISN_CheckUrlResult result)
    {
        switch (result.url)
        {
            case "fb://":
                if (result.IsSucceeded)
                {
                    IsFacebookInstalled = true;
                }
                else
                {
                    IsFacebookInstalled = false;
                }
                break;
            case "whatsapp://":
                if (result.IsSucceeded)
                {
                    IsWhatsAppInstalled = true;
                }
                else
                {
                    IsWhatsAppInstalled = false;
                }
                break;
        }
    }
}
