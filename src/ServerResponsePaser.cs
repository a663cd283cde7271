/*
 * Turns a server reply string into ServerResponseData, reading the status, token and payload
 * fields when they are present.
 */
using UnityEngine;

public class ServerResponsePaser
{
	public ServerResponsePaser ()
	{
	}

	public static ServerResponseData ParseServerResponse (string responseText)
	{
		JSONObject jsonData;
		ServerResponseData serverResponse;

		jsonData = new JSONObject (responseText);

		serverResponse = new ServerResponseData ();
		// Failure stays when the reply has no status field.
		serverResponse.Status = ServerResponseStatus.Failure;

		JSONObject fieldStatus = jsonData.GetField ("status");
		if (fieldStatus != null) {
			// The numeric status is truncated to int and cast to the enum.
			serverResponse.Status = (ServerResponseStatus)(int)fieldStatus.n;
		}

		JSONObject fieldUserId = jsonData.GetField ("user");
		if (fieldUserId != null) {
			// The user field is only logged, not stored.
			DebugController.Log ("userID: " + fieldUserId.str);
		}

		JSONObject fieldToken = jsonData.GetField ("token");
		if (fieldToken != null) {
			string token = fieldToken.str;
			DebugController.Log ("token received");

			serverResponse.Token = token;
		}
		
		JSONObject fieldData = jsonData.GetField ("data");
		if (fieldData != null) {
			serverResponse.JsonData = fieldData;
		}

		JSONObject fieldSaveTime = jsonData.GetField ("savetime");
		if (fieldSaveTime != null) {
			// savetime goes into the same JsonData slot, so when both fields exist it replaces
			// data.
			serverResponse.JsonData = fieldSaveTime;
		}
	
		return serverResponse;
	}
}
