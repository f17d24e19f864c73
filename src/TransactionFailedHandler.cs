/// <summary>
/// Run for a transaction the server did not complete.
/// </summary>
public delegate void TransactionFailedHandler(BaseTransaction transaction);
