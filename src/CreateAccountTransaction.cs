/*
 * Creates an account for the given network user, PIN, hero and initial card, and flushes
 * immediately.
 */
using UnityEngine;

public class CreateAccountTransaction : BaseTransaction
{
    public CreateAccountTransaction(string userId, string userPIN, string heroKey, string initialCardId)
        : base()
    {
        Service = "AccountCreationService";
        Method = "createAccount";

        FlushImmediately = true;
        // The network id is always the PRIRIVAN_PLATFORM constant, whatever the caller passes.
        Args["networkId"] = GameConstants.PRIRIVAN_PLATFORM;
        Args["networkUserId"] = userId;
        Args["networkUserPIN"] = userPIN;
        Args["initialCardId"] = initialCardId;
        Args["heroKey"] = heroKey;
    }

    public override void onComplete()
    {
        // Raising identified runs before the base handler and before SuccessCallback.
        ServiceLocator.userIdManager.RaiseIdentified();

        base.onComplete();
    }
}
