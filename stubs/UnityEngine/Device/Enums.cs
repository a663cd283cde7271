// Stand-in for Unity's enums KeyCode, RuntimePlatform, NetworkReachability, TouchPhase and HideFlags.
namespace UnityEngine
{
	/// <summary>
	/// Defines only None and Escape out of Unity's many key codes.
	/// </summary>
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum HideFlags
	{
		None = 0,
		HideAndDontSave = 61
	}
}
