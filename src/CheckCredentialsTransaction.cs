/*
 * Builds an AccountCreationService verifyCredentials request flagged to flush immediately and, on
 * completion, hands the callback the result's "data" subtree, or null after recording the error
 * message.
 */
using System.Collections.Generic;
using MiniJSON;

public class CheckCredentialsTransaction : BaseTransaction
{
 public string ErrorCode;
 public const string ERROR_CODE_INVALID_USERID = "2";
 public CheckCredentialsCompleteDelegate TransactionCompleteCallback;

 public CheckCredentialsTransaction(string mappingId, string mappingType, Dictionary<string, object> mappingData)
 {
  Service = "AccountCreationService";
  Method = "verifyCredentials";
  Args["mappingId"] = mappingId;
  Args["mappingType"] = mappingType;
  // mappingData travels as one JSON string argument.
  Args["mappingData"] = Json.Serialize(mappingData);
  FlushImmediately = true;
 }

 public override void onComplete()
 {
  Dictionary<string, object> dict = null;

  // On error, dict stays null, so the callback must read ErrorCode instead.
  if (ResultsRaw.ContainsKey("errorMessage"))
  {
   ErrorCode = ResultsRaw["errorMessage"] as string;
  }
  else
  {
   dict = ResultsRaw.GetSubtree("data");
  }

  if (TransactionCompleteCallback != null)
  {
   TransactionCompleteCallback(dict);
  }

  // Base completion runs only after the callback.
  base.onComplete();
 }

}
