/// <summary>
/// Groups a status with its JSON data and a token as one value.
/// </summary>
public class ServerResponseData
{
	public ServerResponseStatus Status;
	public JSONObject JsonData;
	public string Token;
}
