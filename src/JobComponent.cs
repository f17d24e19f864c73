/// <summary>
/// A forge job: what it costs in building energy (MaterialCost), how often a day it can be run
/// (DailyCap) and the loot table it rolls on.
/// </summary>
public class JobComponent : BaseComponent
{
	public int DailyCap;
	public int MaterialCost;
	public string LootTable;
}
