/// <summary>
/// Run after a transaction's reply has been applied (after its onComplete).
/// </summary>
public delegate void TransactionSuccessHandler(BaseTransaction transaction);
