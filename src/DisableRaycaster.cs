/*
 * Turns off this GameObject's GraphicRaycaster while an input drag is in progress, so UI graphics
 * ignore pointer hits until the drag finishes. The drag handlers are attached in OnEnable and
 * detached in OnDisable.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableRaycaster : MonoBehaviour
{
    private GraphicRaycaster currentGraphicRaycaster;

    private void Awake()
    {
        // Cached once; both handlers rely on a GraphicRaycaster being on this same GameObject.
        currentGraphicRaycaster = GetComponent<GraphicRaycaster>();
    }

    #region events

    private void OnEnable()
    {
        InputController.OnDragStart +=  HandleOnDragStart;
        InputController.OnDragFinish += HandleOnDragFinished;
    }

    private void OnDisable()
    {
        InputController.OnDragStart -= HandleOnDragStart;
        InputController.OnDragFinish -= HandleOnDragFinished;
    }

    void HandleOnDragStart(Vector2 startPosition)
    {
        currentGraphicRaycaster.enabled = false;
    }

    void HandleOnDragFinished(Vector3 startPosition, Vector3 endPosition)
    {
        currentGraphicRaycaster.enabled = true;
    }

    #endregion
}
