/// <summary>
/// Asks GuildService to leave the current guild; completion does nothing.
/// </summary>
public class LeaveGuildTransaction : BaseTransaction {
	public LeaveGuildTransaction() {
		Service = "GuildService";
		Method = "LeaveGuild";
		FlushImmediately = true;
	}
	
	public override void onComplete() {
	}
}
