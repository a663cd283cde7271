using UnityEngine;
using com.adjust.sdk;

/// <summary>
/// Starts Adjust and keeps what its attribution tells about this install: the network it came
/// from and, for invite links, the inviting player. It also builds the label that ties this
/// player's own invite links to them, and keeps whether the player is a partner user.
/// </summary>
public class AdjustIoController : MonoBehaviour
{
	public static AdjustIoController Instance;

	/// <summary>
	/// The attribution network, kept under "CurrentNetworkGroup"; "organic" until Adjust attributes
	/// the install.
	/// </summary>
	public string CurrentNetwork;

	void Awake()
	{
		Instance = this;
		CurrentNetwork = PlayerPrefs.GetString("CurrentNetworkGroup", "organic");
	}

	void Start()
	{
		AdjustConfig adjustConfig = new AdjustConfig("ADJUST_APP_TOKEN", ServerCommunicationController.Instance.IsLive ? AdjustEnvironment.Production : AdjustEnvironment.Sandbox);
		adjustConfig.setAttributionChangedDelegate(HandleAttributionChanged);
		Adjust.start(adjustConfig);
	}

	/// <summary>
	/// URL-escaped, because it is sent as the label of an invite link; the attribution of an
	/// install from that link returns it as the click label.
	/// </summary>
	public string GetPlayerInfoJsonString()
	{
		JSONObject playerInfo = new JSONObject(JSONObject.Type.OBJECT);
		playerInfo.AddField("player_id", GameState.Instance.Player.PlayerId);
		playerInfo.AddField("player_name", GameState.Instance.Player.PlayerName);

		return WWW.EscapeURL(playerInfo.ToString());
	}

	public bool IsPlayerValnenexUser()
	{
		return PlayerPrefs.GetInt("IsValnenexUser", 0) == 1;
	}

	public void SetAsValnenexUser()
	{
		PlayerPrefs.SetInt("IsValnenexUser", 1);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Answer of the partner credit request; only a granted request is shown to the player.
	/// </summary>
	public void GetValnenexReward(bool successful)
	{
		if (successful) {
			PopupController.Instance.ShowValnenexRequestSuccessPopup();
		}
	}

	void HandleAttributionChanged(AdjustAttribution attribution)
	{
		if (!string.IsNullOrEmpty(attribution.network)) {
			CurrentNetwork = attribution.network;
			PlayerPrefs.SetString("CurrentNetworkGroup", CurrentNetwork);
			PlayerPrefs.Save();
		}

		if (!string.IsNullOrEmpty(attribution.clickLabel)) {
			string invitingPlayerId = string.Empty;
			new JSONObject(WWW.UnEscapeURL(attribution.clickLabel)).GetField(ref invitingPlayerId, "player_id", string.Empty);
			InviteController.Instance.SetInvitingPlayer(invitingPlayerId);
		}
	}
}
