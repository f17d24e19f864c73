/// <summary>
/// Key/value storage kept by the platform outside the device (Kindle's cloud sync), held by
/// ServiceLocator.ExternalPersistence.
/// </summary>
public interface IExtPersistManager
{
	/// <summary>
	/// The callback runs once the service is ready or known not to be.
	/// </summary>
	void Init(Callback callback);

	bool IsEnabled();

	/// <summary>
	/// Null when the key has no value.
	/// </summary>
	string getProperty(string key);

	void setProperty(string key, string val);
}
