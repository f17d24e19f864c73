/// <summary>
/// Asks UserService to force a synchronize, then runs the supplied callback on completion, skipping
/// it when null.
/// </summary>
public class ForceSynchronizeTransaction : BaseTransaction {

    public Callback m_OnSuccess;

    public ForceSynchronizeTransaction( Callback cb ) {
        Service = "UserService";
        Method = "forceSynchronize";
        m_OnSuccess = cb;
        FlushImmediately = true;
    }
	
	public override void onComplete() {
        if ( m_OnSuccess != null )
            m_OnSuccess();
	}
}
