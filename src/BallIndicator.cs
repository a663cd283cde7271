/*
 * Turns drag updates from InputController into the look of a UI shot indicator. The handler
 * rotates this transform to face along the drag, sets the widths of a drag line and a curve and
 * the drag line's height from the drag length, and changes the drag line's hue starting from its
 * starting hue. It is attached in Awake and detached in OnDestroy, so it only runs while this
 * component exists. Drag length is measured after both points go through
 * Helpers.AdjustPositionToScreenScale and is capped by BallController.Instance's maximum drag
 * length, so that instance must exist before the first drag update.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallIndicator : MonoBehaviour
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

    [SerializeField]
    private Image imageDragLine;

    #endregion

    #region public variables

    #endregion

    #region private variables

    /// <summary>
    /// Target rotation written by each drag update; only its z component is ever changed.
    /// </summary>
    private Vector3 currentLocalEulerAngles = Vector3.zero;

    /// <summary>
    /// Scratch value reused by each drag update to swap the hue of the drag line's color.
    /// </summary>
    private HSBColor currentHSBColor;
    private float spawnHue;

    #endregion

    #region unity callback methods

    private void Awake()
    {
        InputController.OnDragUpdate += HandleOnDragUpdate;
        // Read once, before any drag has recolored the image, so it keeps the image's starting hue
        // as the reference for later hue changes; reading it after a drag would pick up an already
        // shifted hue.
        spawnHue = HSBColor.FromColor(imageDragLine.color).h;
    }

    private void OnDestroy()
    {
        InputController.OnDragUpdate -= HandleOnDragUpdate;
    }

    private void FixeUpdate()
    {
        transform.localEulerAngles = Vector3.Slerp(transform.localEulerAngles, currentLocalEulerAngles, Time.fixedDeltaTime);
    }

    #endregion

    #region custom methods

    private void HandleOnDragUpdate(Vector3 startPositionInScreenCoords, Vector3 endPositionInScreenCoords, bool isValid)
    {
        // Vector3.Angle is unsigned (0 to 180), so the branch below uses the drag's vertical
        // direction to tell the two halves apart. Examples: straight down gives 90 and z = 0;
        // down-right at 45 degrees gives z = 45; straight right takes the else branch with 0 and z
        // = 90; straight up gives z = 180; straight left gives z = 270.
        float angleInDegrees = Vector3.Angle(endPositionInScreenCoords - startPositionInScreenCoords, Vector3.right);

        if (startPositionInScreenCoords.y > endPositionInScreenCoords.y)
        {
            currentLocalEulerAngles.z = 90.0f - angleInDegrees;
        }
        else
        {
            currentLocalEulerAngles.z = angleInDegrees + 90.0f;
        }

        // Applied at once, so the indicator faces the drag on the same update.
        transform.localEulerAngles = currentLocalEulerAngles;

        Vector2 startPosition = Helpers.AdjustPositionToScreenScale(startPositionInScreenCoords);
        Vector2 endPosition = Helpers.AdjustPositionToScreenScale(endPositionInScreenCoords);

        int maxDragLength = BallController.Instance.GetMaxDragLength();
        // Clamped so the sizes and hue below never get a length past the configured maximum,
        // however far the pointer goes.
        float distance = Mathf.Clamp(Vector2.Distance(startPosition, endPosition), 0.0f, maxDragLength);

        // Each call passes the clamped distance with the input range 0 to maxDragLength and an
        // output range: line width 0 to 200, curve width 50 to 300, line height 16 down to 10; the
        // hue call starts its input range at 100 and runs from spawnHue to 0.
        float dragLineSize = Helpers.FXLinear(distance, 0, maxDragLength, 0, 200);
        float curveSize = Helpers.FXLinear(distance, 0, maxDragLength, 50, 300);
        float dragLineHeight = Helpers.FXLinear(distance, 0, maxDragLength, 16, 10);
        float dragLineHue = Helpers.FXLinear(distance, 100, maxDragLength, spawnHue, 0);

        // A fixed 15 is added on top of the mapped width, so the drag line keeps that width even
        // when the mapped value is 0.
        rectTransformDragLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, dragLineSize + 15);
        rectTransformCurve.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, curveSize);
        rectTransformDragLine.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, dragLineHeight);

        // The current color is read again so that only the hue changes; the other components stay
        // as the image already has them.
        currentHSBColor = HSBColor.FromColor(imageDragLine.color);
        currentHSBColor.h = dragLineHue;
        imageDragLine.color = currentHSBColor.ToColor();
    }

    #endregion

    #region event handlers

    #endregion

    #region next level

    #endregion

    #region coroutines

    #endregion

    #region torlerable validations

    #endregion
}
