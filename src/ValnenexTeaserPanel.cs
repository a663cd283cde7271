/*
 * Fades a CanvasGroup panel in half a second after it is enabled, and when hideAutomatically is
 * set, deactivates it 2.5 s after enabling. FadeOut cancels a pending fade-in, tweens alpha to
 * zero over 0.3 s and deactivates the panel 0.4 s after the call. Alpha changes go through iTween
 * calling SetCanvasGroupAlpha.
 */
using UnityEngine;

public class ValnenexTeaserPanel : MonoBehaviour
{
	private CanvasGroup canvasGroup;

	[SerializeField]
	private bool hideAutomatically;

    public void FadeOut()
    {
        this.CancelInvoke("FadeIn");
        iTween.Stop(this.gameObject);
        iTween.ValueTo(
            this.gameObject,
            iTween.Hash(
                "from", this.canvasGroup.alpha,
                "to", 0.0f,
                "time", 0.3f,
                "onupdate", "SetCanvasGroupAlpha",
                "onupdatetarget", this.gameObject));
        this.Invoke("DeactivateGameObject", 0.4f);
    }
    
	private void Awake()
	{
        this.canvasGroup = this.GetComponent<CanvasGroup>();
	}

	private void OnEnable()
	{
        // Starts fully transparent so the delayed fade-in always begins from zero.
        this.SetCanvasGroupAlpha(0.0f);
        this.Invoke("FadeIn", 0.5f);
        if (this.hideAutomatically)
        {
            // The timer counts from enabling. After the 0.5 s delay and the 0.5 s fade, the panel
            // stays fully visible for about 1.5 s, then disappears without fading.
            this.Invoke("DeactivateGameObject", 2.5f);
        }
    }

    private void FadeIn()
    {
        iTween.ValueTo(
            this.gameObject,
            iTween.Hash(
                "from", this.canvasGroup.alpha,
                "to", 1.0f,
                "time", 0.5f,
                "onupdate", "SetCanvasGroupAlpha",
                "onupdatetarget", this.gameObject,
                "oncomplete", "StopTween",
                "oncompletetarget", this.gameObject));
    }

    private void StopTween()
    {
        iTween.Stop(this.gameObject);
    }
    
    private void SetCanvasGroupAlpha(float value)
    {
        this.canvasGroup.alpha = value;
    }

    private void DeactivateGameObject()
    {
        iTween.Stop(this.gameObject);
        this.gameObject.SetActive(false);
    }
}
