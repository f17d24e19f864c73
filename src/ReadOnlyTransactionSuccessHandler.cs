/// <summary>
/// Run after a read-only transaction's reply has been applied (after its onComplete).
/// </summary>
public delegate void ReadOnlyTransactionSuccessHandler(ReadOnlyTransaction transaction);
