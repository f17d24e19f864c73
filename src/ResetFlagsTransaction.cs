/// <summary>
/// Asks UserService to reset the player's flags; it sends no arguments.
/// </summary>
public class ResetFlagsTransaction : BaseTransaction {
    public ResetFlagsTransaction() : base() {
        Service = "UserService";
        Method = "resetFlags";
    }

    public override void onComplete() {
        base.onComplete();
    }
}
