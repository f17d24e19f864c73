/// <summary>
/// Sends the chosen screen name at once and routes the reply back to the popup that queued it: a
/// screenNameExists key calls OnNameTaken, and any other reply calls OnValidated.
/// </summary>
public class SetScreenNameTransaction : BaseTransaction {

    protected AccountNamingPopup anp;

    public SetScreenNameTransaction(string screenName, AccountNamingPopup popup)
        : base() {
        this.anp = popup;
        Service = "UserService";
        Method = "SetScreenName";
        Args.Add("screenName", screenName);
        FlushImmediately = true;
    }

    public override void onComplete() {
        if (ResultsRaw.ContainsKey("screenNameExists")) {
            anp.OnNameTaken();
        }
        else {
            anp.OnValidated();
        }
        base.onComplete();
    }

}
