/*
 * Positions and orients a second copy of the shot indicator from a given spawn point and drag,
 * using the same angle and width rules as the live indicator but applied once per call instead of
 * per drag event. SetGhostValues writes to the RectTransform cached in Awake, so it must not be
 * called before this component has woken. Screen points are scaled to an 800 by 480 reference
 * before the length is measured, and the length is capped by BallController.Instance's maximum
 * drag length. Only the widths of the drag line and curve change; their height and color are left
 * as they are.
 */
using UnityEngine;

public class BallIndicatorGhost : MonoBehaviour
{
    #region delegates

    #endregion

    #region events

    #endregion

    #region constants

    #endregion

    #region enums

    #endregion

    #region inspector variables

    [SerializeField]
    private RectTransform rectTransformBall;

    [SerializeField]
    private RectTransform rectTransformDragLine;

    [SerializeField]
    private RectTransform rectTransformCurve;

    #endregion

    #region public variables

    #endregion

    #region private variables

    private RectTransform rectTransform;

    #endregion

    #region unity callback methods

    #endregion

    #region custom methods

    public void SetGhostValues(Vector3 spawnPosition, Vector3 startPosition, Vector3 endPosition)
    {
        // anchoredPosition is a Vector2, so the z of spawnPosition is dropped.
        rectTransform.anchoredPosition = spawnPosition ;

        // Same rule as the live indicator: the unsigned angle to the right plus the drag's
        // vertical direction gives z, e.g. a drag straight down yields 0 and straight up yields
        // 180.
        float angleInDegrees = Vector3.Angle(endPosition - startPosition, Vector3.right);
        Vector3 currentLocalEulerAngles = Vector3.zero;
        if (startPosition.y > endPosition.y)
        {
            currentLocalEulerAngles.z = 90.0f - angleInDegrees;
        }
        else
        {
            currentLocalEulerAngles.z = angleInDegrees + 90.0f;
        }

        transform.localEulerAngles = currentLocalEulerAngles;

        // Maps screen pixels onto an 800 by 480 reference, e.g. on a 1600 by 960 screen the point
        // (800, 480) becomes (400, 240), so the measured length does not depend on the device
        // resolution.
        Vector2 startPositionScaled = new Vector2(startPosition.x / Screen.width * 800,
                                                  startPosition.y / Screen.height * 480);
        Vector2 endPositionScaled = new Vector2(endPosition.x / Screen.width * 800,
                                                endPosition.y / Screen.height * 480);

        int maxDragLength = BallController.Instance.GetMaxDragLength();
        float distance = Mathf.Clamp(Vector2.Distance(startPositionScaled, endPositionScaled), 0.0f, maxDragLength);

        float dragLineSize = Helpers.FXLinear(distance, 0, maxDragLength, 0, 200);
        float curveSize = Helpers.FXLinear(distance, 0, maxDragLength, 50, 300);

        // Same width mapping and fixed extra 15 as the live drag line, so the ghost matches the
        // indicator for the same drag.
        rectTransformDragLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, dragLineSize + 15);
        rectTransformCurve.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, curveSize);
    }

    #endregion

    #region event handlers

    #endregion

    #region next level

    #endregion

    #region coroutines

    #endregion

    #region torlerable validations

    private void Awake()
    {
        // Cached here because SetGhostValues writes its anchoredPosition on every call.
        rectTransform = GetComponent<RectTransform>();
    }

    #endregion
}
