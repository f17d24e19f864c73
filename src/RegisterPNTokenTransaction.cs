/// <summary>
/// Registers a device's push notification token with UserService under
/// pushNotificationRegistrationId; only base handling runs on reply.
/// </summary>
public class RegisterPNTokenTransaction : BaseTransaction {

    public RegisterPNTokenTransaction(string deviceType, string pnToken) : base() {
        Service = "UserService";
        Method = "RegisterPN";
        Args.Add("deviceType", deviceType);
        Args.Add("pushNotificationRegistrationId", pnToken);
    }

    public override void onComplete() {
        base.onComplete();
    }
}
