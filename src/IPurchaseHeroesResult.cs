using System.Collections.Generic;

/// <summary>
/// Outcome of a purchase that grants heroes: the raw item lists and the heroes by id.
/// </summary>
public interface IPurchaseHeroesResult
{
	List<Dictionary<string, int>> ItemsRaw { get; set; }

	Dictionary<string, EntityPersistentData> Heroes { get; set; }
}
