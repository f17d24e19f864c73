/// <summary>
/// One rewarded-video network VideoAdsManager can hold in Providers.
/// </summary>
public interface IVideoAdProvider
{
}
