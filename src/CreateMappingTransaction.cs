/*
 * Creates an account mapping of a given type and id, carrying extra data, and reports a user id or
 * sentinel to an optional callback.
 */
using System;
using System.Collections.Generic;

public class CreateMappingTransaction : BaseTransaction
{
    public CreateMappingCompleteDelegate TransactionCompleteCallback = null;

    public CreateMappingTransaction(string mappingId, string mappingType, Dictionary<string, object> mappingData)
        : base()
    {
        Service = "AccountCreationService";
        Method = "createMapping";
        Args["mappingId"] = mappingId;
        Args["mappingType"] = mappingType;
        // The data map is sent as a JSON string, not as a nested object.
        Args["mappingData"] = Json.Serialize(mappingData);

        FlushImmediately = true;
    }

    public override void onComplete()
    {
        string userId = string.Empty;

        if (ResultsRaw.ContainsKey("errorMessage"))
        {
            GameLog.error("Error when checking mapping with code: " + ResultsRaw["errorMessage"].ToString());

            // Error code 2 maps to the sentinel _user_exists_. Any other error code leaves userId
            // empty.
            if (ResultsRaw["errorMessage"].ToString() == "2")
            {
                userId = "_user_exists_";
            }
        }
        else
        {
            // Without an errorMessage, the response must contain data, or the lookup throws.
            userId = Convert.ToString(ResultsRaw["data"]);
        }

        if (TransactionCompleteCallback != null)
        {
            // The callback gets one of three cases: a user id, the sentinel, or an empty string.
            TransactionCompleteCallback(userId);
        }

        base.onComplete();
    }
}
