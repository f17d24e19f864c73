/// <summary>
/// Activates the VIP option at the given index (its duration and price are the server's); the
/// client has already started the VipActive ticker.
/// </summary>
public class ActivateVipTransaction : BaseTransaction
{
	public ActivateVipTransaction(int index)
	{
		Service = "UserService";
		Method = "ActivateVip";
		Args["index"] = index;
	}
}
