/// <summary>
/// Asks UserService to forget this device's unique ID; a reply holding a success key sets
/// Successful and flushes local persistence.
/// </summary>
public class ForgetDeviceTransaction : BaseTransaction {
	public bool Successful;

	public ForgetDeviceTransaction() {
		Args["deviceId"] = GameConstants.deviceUniqueIdentifier;
		Service = "UserService";
		Method = "forgetDevice";
		FlushImmediately = true;
	}
	
	public override void onComplete() {
		if (ResultsRaw.ContainsKey("success")) {
			Successful = true;
			ServiceLocator.persistence.flush();
		}
		base.onComplete();
	}
}
