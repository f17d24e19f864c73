/// <summary>
/// How much of a resource an entity (an inventory item) holds.
/// </summary>
public class ResourceData : BaseComponentPersistentData
{
	public double quantity;
}
