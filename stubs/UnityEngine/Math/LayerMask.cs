// Stand-in for Unity's UnityEngine.LayerMask (layer names of the project's layer settings).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// Unity's built-in layers (0-5), then the project's own layers from 8 on.
		private static readonly string[] layerNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ball", "OldBall", "ReplayBall", "ShadowBall", "InputArea", "WinBoxCollider"
		};

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(layerNames, layerName);
		}
	}
}
