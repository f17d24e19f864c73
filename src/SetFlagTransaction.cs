/// <summary>
/// Sets a named user flag through UserService, sent as flagName; amount is 1 unless the caller
/// passes another value.
/// </summary>
public class SetFlagTransaction : BaseTransaction {
    public SetFlagTransaction(string FlagName, int amount = 1) : base() {
        Service = "UserService";
        Method = "SetFlag";
        Args.Add("flagName", FlagName);
        Args.Add("amount", amount);
    }

    public override void onComplete() {
        base.onComplete();
    }
}
