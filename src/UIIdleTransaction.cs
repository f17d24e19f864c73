/// <summary>
/// Idles the session right away, and after base handling calls the transaction manager's
/// DANGERALLSTOP.
/// </summary>
public class UIIdleTransaction : BaseTransaction
{

	public UIIdleTransaction() : base()
	{
		Service = "UserService";
		Method = "IdleImmediately";
		FlushImmediately = true;
	}

	public override void onComplete()
	{
        base.onComplete();
        ServiceLocator.TransactionManager.DANGERALLSTOP();
	}
}
