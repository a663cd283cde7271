/*
 * Configures one level cell in the level list from a Level's status, and toggles its selection and
 * lock outlines.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
    public Level CurrentLevel;

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Image levelIcon;

    [SerializeField]
    private Sprite RibbonPerfect;

    [SerializeField]
    private GameObject RibbonDone;

    [SerializeField]
    private GameObject SelectOutLine;

    [SerializeField]
    private GameObject LockedOutLine;

    [SerializeField]
    private GameObject facebookLock;

    [SerializeField]
    private Image ImageBg;

    [SerializeField]
    private Sprite spriteLock;

    [SerializeField]
    private Sprite spriteDone;

    [SerializeField]
    private Sprite spriteNumber;

    [SerializeField]
    private Color[] colors;

    public int LevelID = 0;

    /// <summary>
    /// position is the zero-based index the caller passes, shown one-based: 0 displays "1". Only
    /// the Done status shows this number.
    /// </summary>
    public void InitNew(Level level, int position)
    {
        CurrentLevel = level;
        LevelID = level.LevelPosition;
        position++;
        // The icon and text are hidden and the tint reset first, so every status branch starts
        // from the same base state.
        levelIcon.gameObject.SetActive(false);
        levelText.gameObject.SetActive(false);
        ImageBg.color = Color.white;
        switch (level.CurrentLevelStatus)
        {
        case Level.LevelStatus.Locked:
            ImageBg.sprite = spriteLock;
            break;
        case Level.LevelStatus.Unlocked:
            ImageBg.sprite = spriteDone;
            break;
        case Level.LevelStatus.Done:
            levelText.gameObject.SetActive(true);
            levelText.text = position.ToString();
            ImageBg.sprite = spriteNumber;
            ImageBg.color = colors[0];
            break;
        case Level.LevelStatus.Perfect:
            ImageBg.sprite = RibbonPerfect;
            levelText.text = string.Empty;
            break;
        // The Facebook status only shows the lock overlay and keeps whatever sprite the prefab
        // already has.
        case Level.LevelStatus.Facebook:
            facebookLock.SetActive(true);
            break;
        }
    }

    /// <summary>
    /// Shows the locked outline; nothing in this class hides it again.
    /// </summary>
    public void Animate()
    {
        LockedOutLine.SetActive(true);
    }

    public void Select()
    {
        SelectOutLine.SetActive(true);
    }

    public void DeSelect()
    {
        SelectOutLine.SetActive(false);
    }
}
