using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown while the next opponent is searched. It loads the avatar of the opponent the server
/// names, and ServerCommunicationController opens the match once that avatar has loaded; in a bot
/// game it waits a moment and then has a bot match loaded.
/// </summary>
public class WaitForNextMatchScreen : MonoBehaviour
{
	[SerializeField]
	private Image opponentAvatarImage;

	[SerializeField]
	private float botSearchTime = 2f;

	private Level botLevel;
	private bool isFirstMatchAfterTutorial;
	private bool hasPendingAvatar;
	private string pendingAvatarUrl;

	public void Init(Level level, bool playBotGame, bool firstMatchAfterTutorial)
	{
		botLevel = level;
		isFirstMatchAfterTutorial = firstMatchAfterTutorial;

		if (playBotGame) {
			StartCoroutine(StartRandomMatch());
		}
	}

	/// <summary>
	/// Subscribed for the object's whole life, because the server's answer can arrive before the
	/// screen is shown.
	/// </summary>
	void Awake()
	{
		ServerCommunicationController.OnOpenMatchNextPlayerFound += HandleOnOpenMatchNextPlayerFound;
	}

	void OnDestroy()
	{
		ServerCommunicationController.OnOpenMatchNextPlayerFound -= HandleOnOpenMatchNextPlayerFound;
	}

	void OnEnable()
	{
		if (hasPendingAvatar) {
			LoadAvatar();
		}
	}

	void HandleOnOpenMatchNextPlayerFound(string nextPlayerUrl)
	{
		hasPendingAvatar = true;
		pendingAvatarUrl = nextPlayerUrl;

		// A coroutine cannot start on an inactive object; OnEnable loads the avatar then.
		if (gameObject.activeInHierarchy) {
			LoadAvatar();
		}
	}

	void LoadAvatar()
	{
		hasPendingAvatar = false;
		StartCoroutine(Helpers.LoadImage(opponentAvatarImage, pendingAvatarUrl));
	}

	/// <summary>
	/// The bot is any member of BotData.BotPlayers; its number is also its avatar name.
	/// </summary>
	IEnumerator StartRandomMatch()
	{
		yield return new WaitForSeconds(botSearchTime);

		int botId = Random.Range(0, System.Enum.GetValues(typeof(BotData.BotPlayers)).Length);
		ServerCommunicationController.Instance.LoadBotGame(botLevel, botId, isFirstMatchAfterTutorial);
	}
}
