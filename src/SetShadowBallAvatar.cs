/*
 * Pops an avatar marker up when enabled and shrinks it away after about four seconds, or as soon
 * as it comes within 3 units of the WinBox-tagged object. If no such object exists, it destroys
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetShadowBallAvatar : MonoBehaviour
{
    [SerializeField]
    private Image currentAvatarImage;
    private float timePassed;
    private bool isScaled;
    private bool isFastFadeOut;
    private GameObject target;
    private bool isAlive = true;

    private void OnEnable()
    {
        transform.localScale = Vector3.one * 0.01f;
        isFastFadeOut = false;
        target = GameObject.FindWithTag("WinBox");
    }

    private void Update()
    {
        if (target == null || gameObject == null)
        {
            Destroy(gameObject);
            return;
        }

        var dist = Vector3.Distance(gameObject.transform.position, target.transform.position);

        if (dist < 3f)
        {
            // Jumping to 4 means the += below pushes the time past 4 in this same frame, so the
            // shrink starts at once.
            timePassed = 4f;
        }

        // Time runs four times faster when isFastFadeOut is set.
        timePassed += Time.deltaTime * (isFastFadeOut ? 4 : 1);

        if (timePassed > 0 && !isScaled)
        {
            iTween.ScaleTo(gameObject, Vector3.one * 0.5f, 0.25f);
            isScaled = true;
        }

        // isAlive makes the shrink tween start only once.
        if (timePassed > 4 && isAlive)
        {
            isAlive = false;
            iTween.ScaleTo(gameObject, Vector3.one * 0.0001f, 0.25f);
        }
    }

    public void UpdateAvatar(PlayerPackage player)
    {
        StartCoroutine(Helpers.LoadImage(currentAvatarImage, player.PlayerAvatarUrl));
    }
}
