// Stand-in for the GrowMobile plug-in: counts the app opens reported to it.
public static class GrowMobileSDK
{
	public static int OpensReported { get; private set; }

	public static void reportOpen()
	{
		OpensReported++;
	}
}
