/// <summary>
/// Asks the admin service to forget this device, identified by its advertising identifier, and then
/// flushes local persistence on success.
/// </summary>
public class AdminForgetDeviceTransaction : BaseTransaction
{
    public AdminForgetDeviceTransaction()
        : base()
    {
        Service = "AdminService";
        Method = "ForgetDevice";
        Args["deviceId"] = GameConstants.deviceAdvertisingIdentifier;
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        ServiceLocator.persistence.flush();
    }
}
