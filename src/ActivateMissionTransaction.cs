/// <summary>
/// Activates the mission, given by template id, on the server; the client has already run its
/// OnActivate triggers.
/// </summary>
public class ActivateMissionTransaction : BaseTransaction
{
	public ActivateMissionTransaction(string missionEtId)
	{
		Service = "QuestService";
		Method = "ActivateMission";
		Args["missionId"] = missionEtId;
	}
}
