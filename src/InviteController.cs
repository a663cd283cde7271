using UnityEngine;

/// <summary>
/// Keeps the player whose invite link brought this install (the link's label, written by
/// AdjustIoController.GetPlayerInfoJsonString, comes back with the install's attribution) and
/// whether the server has accepted that invite, which it does once, when the player is logged in.
/// </summary>
public class InviteController : MonoBehaviour {

	#region singleton

	public static InviteController Instance;

	#endregion

	private string invitingPlayerId = string.Empty;
	private bool isInviteAccepted;

	#region unity interface

	void Awake(){
		Instance = this;
	}

	void OnEnable(){
		GameState.OnGameScreenChanged += HandleOnGameScreenChanged;
	}

	void OnDisable(){
		GameState.OnGameScreenChanged -= HandleOnGameScreenChanged;
	}

	#endregion

	#region public interface

	public void SetInvitingPlayer(string playerId){
		invitingPlayerId = playerId;
		AcceptInvite ();
	}

	public void LoadValues(){
		string inviteStr = PlayerPrefs.GetString ("Invite", string.Empty);
		if (!string.IsNullOrEmpty (inviteStr)) {
			JSONObject jsonInvite = new JSONObject (inviteStr, false);
			jsonInvite.GetField (ref invitingPlayerId, "InvitingPlayerId", string.Empty);
			jsonInvite.GetField (ref isInviteAccepted, "IsInviteAccepted", false);
		}
	}

	public void SaveValues(){
		JSONObject jsonInvite = new JSONObject (JSONObject.Type.OBJECT);
		jsonInvite.AddField ("InvitingPlayerId", invitingPlayerId);
		jsonInvite.AddField ("IsInviteAccepted", isInviteAccepted);
		PlayerPrefs.SetString ("Invite", jsonInvite.ToString ());
	}

	#endregion

	/// <summary>
	/// The main menu is reached again after login, so a pending invite is accepted then.
	/// </summary>
	void HandleOnGameScreenChanged(GameState.GameScreen gameScreen){
		if (gameScreen == GameState.GameScreen.MainMenu) {
			AcceptInvite ();
		}
	}

	void AcceptInvite(){
		if (isInviteAccepted || string.IsNullOrEmpty (invitingPlayerId) || !ServerCommunicationController.Instance.IsLoggedIn) {
			return;
		}

		isInviteAccepted = true;
		ServerCommunicationController.Instance.AcceptInvite (invitingPlayerId);
	}
}
