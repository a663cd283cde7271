// Stand-in for Unity's UnityEngine.LocationInfo (a GPS reading; src only declares one, so it holds nothing).
namespace UnityEngine
{
	public struct LocationInfo
	{
	}
}
