/// <summary>
/// Asks SocialService to remove a friend by id; completion runs only the base handling.
/// </summary>
public class RemoveFriendTransaction : BaseTransaction {
    public RemoveFriendTransaction(string friendId) : base() {
        Service = "SocialService";
        Method = "removeFriend";
        Args.Add("friendId", friendId);
    }

    public override void onComplete() {
        base.onComplete();
    }

}
