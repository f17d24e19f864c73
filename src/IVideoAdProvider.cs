/// <summary>
/// One rewarded-video network VideoAdsManager can hold in Providers; the provider with an ad and
/// the highest Priority plays.
/// </summary>
public interface IVideoAdProvider
{
	/// <summary>
	/// Reads the provider's settings from manager.RuntimeSettings and starts loading ads.
	/// </summary>
	void init(VideoAdsManager manager);

	bool IsVideoAvailable();

	/// <summary>
	/// The callback receives true when the video was watched to the end.
	/// </summary>
	void ConfigureCallback(VideoAdsManager.VideoFinished callback);

	void PlayVideo();

	string Name();

	int Priority();
}
