using UnityEngine;

/// <summary>
/// Remembers the player whose invite link brought this install and accepts that invite on the
/// server once, as soon as the player is logged in.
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

	/// <summary>
	/// Only the first inviting player counts, and a player cannot invite themselves.
	/// </summary>
	public void SetInvitingPlayer(string playerId){
		if (!string.IsNullOrEmpty (invitingPlayerId) || string.IsNullOrEmpty (playerId) || playerId == GameState.Instance.Player.PlayerId) {
			return;
		}

		invitingPlayerId = playerId;
		SaveValues ();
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
		PlayerPrefs.Save ();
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
		SaveValues ();
		ServerCommunicationController.Instance.AcceptInvite (invitingPlayerId);
	}
}
