/// <summary>
/// Looks up a player by screen name through the admin service. After a successful response, Found
/// and UserId say whether a player id came back.
/// </summary>
public class AdminFindScreenNameTransaction : BaseTransaction
{
    public bool Found;
    public string UserId;
    public string ScreenName;

    public AdminFindScreenNameTransaction(string screenName)
        : base()
    {
        Service = "AdminService";
        Method = "LookupScreenName";
        Args["screenName"] = screenName;
        ScreenName = screenName;
        FlushImmediately = true;
    }

    public override void onComplete()
    {
        // With no playerId key, Found stays false and UserId stays null, so callers should check
        // Found first.
        if (ResultsRaw.ContainsKey("playerId"))
        {
            UserId = ResultsRaw["playerId"] as string;
            Found = true;
        }

        base.onComplete();
    }
}
