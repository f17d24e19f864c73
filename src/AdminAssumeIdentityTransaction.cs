/// <summary>
/// Admin lookup of a player by screen name that also returns the player's credentials, so the
/// device can log in as that player; read Found, UserId and AuthHash after completion.
/// </summary>
public class AdminAssumeIdentityTransaction : BaseTransaction
{
	public bool Found;
	public string UserId;
	public string AuthHash;
	public string ScreenName;

	public AdminAssumeIdentityTransaction(string screenName)
		: base()
	{
		Service = "AdminService";
		Method = "AssumeIdentity";
		Args["screenName"] = screenName;
		ScreenName = screenName;
		FlushImmediately = true;
	}

	public override void onComplete()
	{
		// Found only when the reply carries both the player's id and its auth hash.
		if (ResultsRaw.ContainsKey("playerId") && ResultsRaw.ContainsKey("authHash"))
		{
			UserId = ResultsRaw["playerId"] as string;
			AuthHash = ResultsRaw["authHash"] as string;
			Found = true;
		}
		base.onComplete();
	}
}
