/// <summary>
/// The client's build version: the dotted version the server's gameVersion is checked against,
/// and the build number the release notes compare with the last one seen.
/// </summary>
public static class CurrentBundleVersion
{
	public const string bundleVersion = "3.0.0";
	public const int bundleVersionCode = 300;
}
