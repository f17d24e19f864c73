using System.Collections.Generic;

/// <summary>
/// One rule of an event: a change of the resource or counter Key (from Source, when given) of the
/// kind Type ("Increment", "Decrement", "Delta") scores Multiplier times the change.
/// </summary>
[System.Serializable]
public class EventAction
{
	public string Key;
	public string Source;
	public string Type;
	public double Multiplier = 1;

	public static EventAction Load(Dictionary<string, object> data)
	{
		EventAction action = new EventAction();
		action.Key = data.SafeGetString("Key", null);
		action.Source = data.SafeGetString("Source", null);
		action.Type = data.SafeGetString("Type", null);
		action.Multiplier = data.SafeGetDouble("Multiplier", 1);
		return action;
	}
}
