/*
 * Asks the account service whether a mapping of a given type and id exists, and reports the answer
 * to an optional callback.
 */
using System;

public class CheckMappingTransaction : BaseTransaction
{
    public CheckMappingCompleteDelegate TransactionCompleteCallback = null;

    public CheckMappingTransaction(string mappingId, string mappingType)
        : base()
    {
        Service = "AccountCreationService";
        Method = "checkMappingExists";
        Args["mappingId"] = mappingId;
        Args["mappingType"] = mappingType;

        FlushImmediately = true;
    }

    public override void onComplete()
    {
        // An error response leaves this false, so the callback cannot tell an error apart from a
        // mapping that does not exist.
        bool exists = false;

        if (ResultsRaw.ContainsKey("errorMessage"))
        {
            GameLog.error("Error when checking mapping");
        }
        else
        {
            // When no errorMessage is present, the response must contain data. Otherwise the
            // dictionary lookup throws.
            exists = Convert.ToBoolean(ResultsRaw["data"]);
        }

        if (TransactionCompleteCallback != null)
        {
            // The callback runs inside onComplete, before SuccessCallback and after the inbox
            // updates.
            TransactionCompleteCallback(exists);
        }

        base.onComplete();
    }
}
