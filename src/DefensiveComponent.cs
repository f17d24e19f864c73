/// <summary>
/// A defensive building: how many defenders and leaders it holds, and whether it is the master
/// defense (the keep).
/// </summary>
public class DefensiveComponent : BaseComponent
{
	public int DefenderCount;
	public int LeaderCount;
	public bool MasterDefense;
}
