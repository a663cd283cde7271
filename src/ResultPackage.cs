/*
 * Records how often the local player has won and lost against one other player, and converts that
 * record to and from JSON. Reset gives OtherPlayer a fresh PlayerPackage so that ParseJSON can
 * fill it in place. GetJSON needs OtherPlayer to be non-null.
 */
using System;

[Serializable]
public class ResultPackage {

	public PlayerPackage OtherPlayer;
	public int WonAgainstOtherPlayer;
	public int LossAgainstOtherPlayer;

	public ResultPackage() {
		Reset();
	}

	public ResultPackage(PlayerPackage otherPlayer, int wonAgainstOtherPlayer, int lossAgainstOtherPlayer) {
		OtherPlayer = otherPlayer;
		WonAgainstOtherPlayer = wonAgainstOtherPlayer;
		LossAgainstOtherPlayer = lossAgainstOtherPlayer;
	}

	#region JSON

	public JSONObject GetJSON() {
		var jsonResult = new JSONObject();
		jsonResult.AddField("other_player", OtherPlayer.GetJSON());
		jsonResult.AddField("won_against_other_player", WonAgainstOtherPlayer);
		jsonResult.AddField("loss_against_other_player", LossAgainstOtherPlayer);

		return jsonResult;
	}

	public void ParseJSON(JSONObject jsonData) {
		var jsonOtherPlayer = jsonData.GetField("other_player");
		if (jsonOtherPlayer != null) {
			// If "other_player" is absent, OtherPlayer keeps its current values.
			OtherPlayer.ParseJSON(jsonOtherPlayer);
		}
		jsonData.GetField(ref WonAgainstOtherPlayer, "won_against_other_player");
		jsonData.GetField(ref LossAgainstOtherPlayer, "loss_against_other_player");
	}

	public byte[] SerializeJSON() {
		return System.Text.Encoding.UTF8.GetBytes(GetJSON().ToString());
	}

	public ResultPackage DeserializeJSON(byte[] data) {
		// Resetting first replaces OtherPlayer, so its golden shot count starts at 0 and takes the
		// server value instead of keeping a higher old one.
		Reset();
		var json = new JSONObject(System.Text.Encoding.UTF8.GetString(data), false);
		if (json == null) {
			return null;
		}

		ParseJSON(json);

		return this;
	}

	public override string ToString() {
		return System.Text.Encoding.UTF8.GetString(SerializeJSON());
	}

	#endregion // JSON

	private void Reset() {
		OtherPlayer = new PlayerPackage();
		WonAgainstOtherPlayer = 0;
		LossAgainstOtherPlayer = 0;
	}
}
