/*
 * Records one ball launch: start position, force, time and frame, with conversion to and from JSON
 * and UTF-8 bytes. The parameterless constructor and DeserializeJSON start from Reset's defaults
 * (zero vectors, time and frame -1) before any values are applied.
 */
using UnityEngine;
using System;
using System.Text;

[Serializable]
public class TryPackage
{
	public Vector3 StartPositionInWorld;
	public Vector3 Force;
	public float Time;
	public long Frame;

	public TryPackage ()
	{
		Reset ();
	}

	public TryPackage (Vector3 force, Vector3 startPositionInWorld, float time, long frameCnt = -1)
	{
		Force = force;
		StartPositionInWorld = startPositionInWorld;
		Time = time;
		Frame = frameCnt;
	}
	
	public JSONObject GetJSON ()
	{
		JSONObject data = new JSONObject ();
		data.AddField ("pos_start_x", StartPositionInWorld.x);
		data.AddField ("pos_start_y", StartPositionInWorld.y);
		data.AddField ("pos_start_z", StartPositionInWorld.z);
		// Force is written under the pos_end_* keys, and ParseJSON reads those same keys back into
		// Force.
		data.AddField ("pos_end_x", Force.x);
		data.AddField ("pos_end_y", Force.y);
		data.AddField ("pos_end_z", Force.z);
		data.AddField ("time", Time);
		// Frame is written as a string, and ParseJSON converts it back with long.Parse.
		data.AddField ("frame", Frame.ToString ());

		return data;
	}

	public void ParseJSON (JSONObject jsonData)
	{
		jsonData.GetField (ref StartPositionInWorld.x, "pos_start_x");
		jsonData.GetField (ref StartPositionInWorld.y, "pos_start_y");
		jsonData.GetField (ref StartPositionInWorld.z, "pos_start_z");
		jsonData.GetField (ref Force.x, "pos_end_x");
		jsonData.GetField (ref Force.y, "pos_end_y");
		jsonData.GetField (ref Force.z, "pos_end_z");
		jsonData.GetField (ref Time, "time", -1);
		string frameString = "-1";
		jsonData.GetField (ref frameString, "frame", "-1");
		// long.Parse throws if the frame text is not a plain integer.
		Frame = long.Parse (frameString);
	}

	public byte[] SerializeJSON ()
	{
		return Encoding.UTF8.GetBytes (GetJSON ().ToString ());
	}

	/// <summary>
	/// Resets, fills and returns this same instance rather than creating a new one.
	/// </summary>
	public TryPackage DeserializeJSON (byte[] data) 
	{
		Reset ();

		JSONObject jsonData = new JSONObject (Encoding.UTF8.GetString(data));
		if (jsonData == null) {
			return null;
		} else {
			ParseJSON (jsonData);
			return this;
		}
	}

	public override string ToString ()
	{
		// Goes through the UTF-8 bytes and back, which yields the same text as
		// GetJSON().ToString().
		return Encoding.UTF8.GetString (SerializeJSON ());
	}

	void Reset () {
		StartPositionInWorld = Vector3.zero;
		Force = Vector3.zero;
		Time = -1;
		Frame = -1;
	}
}
