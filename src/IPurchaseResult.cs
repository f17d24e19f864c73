using System.Collections.Generic;

/// <summary>
/// Outcome of a purchase (in-app or in-game shop).
/// </summary>
public interface IPurchaseResult
{
	bool Successful { get; set; }

	bool Cancelled { get; set; }

	Dictionary<string, int> Items { get; set; }
}
