/*
 * Sets up a category header. The title is localized and upper-cased. The light and dark colours
 * are indexed by the category's integer value, and the background height comes from the category's
 * level count.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class LevelCaption : MonoBehaviour
{
    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Image titleBkgImage;

    [SerializeField]
    private Image levelsBkgImage;

    public void Init(LevelController.LevelCategory levelCategory)
    {
        titleText.text = ScriptLocalization.Get("Level.Category." + levelCategory).ToUpper();
        titleBkgImage.color = LevelController.Instance.LightCategoryColors[(int)levelCategory];
        levelsBkgImage.color = LevelController.Instance.DarkCategoryColors[(int)levelCategory];
        Rect rect = levelsBkgImage.rectTransform.rect;
        int levelCountOfCategory = LevelController.Instance.GetLevelCountOfCategory(levelCategory);
        // Rows are the ceiling of count / 19: 19 gives 1 row and 20 gives 2. Only exactly two rows
        // get the 90 height, so 57 levels make 3 rows and keep 50.
        int rowCount = 1;
        if (levelCountOfCategory % 19 == 0)
        {
            rowCount = levelCountOfCategory / 19;
        }
        else
        {
            rowCount = levelCountOfCategory / 19 + 1;
        }
        float backgroundHeight = 50f;
        if (rowCount == 2)
        {
            backgroundHeight = 90f;
        }
        levelsBkgImage.rectTransform.rect.Set(rect.x, rect.y, rect.width, rect.height);
        levelsBkgImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, backgroundHeight);
    }
}
