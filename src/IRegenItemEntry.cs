/// <summary>
/// A shop entry whose purchase may refill regenerating items.
/// </summary>
public interface IRegenItemEntry
{
	bool HasRegenItems();
}
