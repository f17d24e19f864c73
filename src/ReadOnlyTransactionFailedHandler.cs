/// <summary>
/// Run for a read-only transaction the server did not complete.
/// </summary>
public delegate void ReadOnlyTransactionFailedHandler(ReadOnlyTransaction transaction);
