/// <summary>
/// The signed-in account: the platform user id and the token the server issued for it, and the
/// account's screen name once it has one.
/// </summary>
public class Authentication
{
	public string AuthenticationToken;
	public string PlatformUserId;
	public string ScreenName;

	public Authentication()
	{
	}
}
