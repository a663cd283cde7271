using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

/// <summary>
/// Popup shown at the start of a round: the opponent's name, level and avatar, and the level to be
/// played with its category. Its PopupTween hides it again.
/// </summary>
public class PlayVersusPopup : MonoBehaviour
{
	[SerializeField]
	private Text otherPlayerNameText;

	[SerializeField]
	private Text otherPlayerLevelText;

	[SerializeField]
	private Image otherPlayerImage;

	[SerializeField]
	private Text levelText;

	[SerializeField]
	private Text levelCategoryText;

	public void Init(PlayerPackage otherPlayerPackage, int level, LevelController.LevelCategory levelCategory)
	{
		otherPlayerNameText.text = otherPlayerPackage.PlayerName;
		otherPlayerLevelText.text = ScriptLocalization.Get("PlayerLevel." + (int)otherPlayerPackage.PlayerLevel);
		otherPlayerImage.sprite = Helpers.GetDefaultAvatar();
		StartCoroutine(Helpers.LoadImage(otherPlayerImage, otherPlayerPackage.PlayerAvatarUrl));

		levelText.text = level.ToString();
		levelCategoryText.text = ScriptLocalization.Get("Level.Category." + levelCategory).ToUpper();
	}
}
