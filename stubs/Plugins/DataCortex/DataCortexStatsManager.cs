// Stand-in for the Data Cortex analytics plug-in: keeps the events it tracks, batch by batch.
using System.Collections.Generic;

public class DataCortexStatsManager
{
	public bool IsQuitting;

	public readonly List<string> CurrentBatch = new List<string>();
	public readonly List<List<string>> PostedBatches = new List<List<string>>();

	public void TrackClose()
	{
		CurrentBatch.Add("close");
	}

	/// <summary>Sends what the current batch holds, if anything, and starts a new one.</summary>
	public void PostCurrentBatch()
	{
		if (CurrentBatch.Count == 0)
		{
			return;
		}
		PostedBatches.Add(new List<string>(CurrentBatch));
		CurrentBatch.Clear();
	}
}
