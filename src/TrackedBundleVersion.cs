/// <summary>
/// The bundle version the game was built with.
/// </summary>
public class TrackedBundleVersion
{
	public static readonly TrackedBundleVersion Instance = new TrackedBundleVersion();

	public TrackedBundleVersionInfo current = new TrackedBundleVersionInfo("1.0");

	public class TrackedBundleVersionInfo
	{
		public readonly string version;

		public TrackedBundleVersionInfo(string version)
		{
			this.version = version;
		}
	}
}
