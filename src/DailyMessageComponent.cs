using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A message of the day: its texts, banner asset, colour scheme, the action its button runs, the
/// window it shows in (StartTime..EndTime, seconds), its Priority, and whether it pops up by
/// itself (AutoPop) until the player has seen it. Seen messages are remembered on the device.
/// </summary>
public class DailyMessageComponent : BaseComponent
{
	public string Title = string.Empty;
	public string BodyText = string.Empty;
	public string ButtonText = string.Empty;
	public string Action;
	public string ActionParameter;
	public string Asset = "none";
	public string ColorScheme;
	public double StartTime;
	public double EndTime;
	public int Priority;
	public bool ShowExpiresTime;
	public bool AutoPop;

	protected string SeenKey
	{
		get { return "motd_seen_" + GetEntityTemplateId(); }
	}

	public bool HasSeen()
	{
		return ServiceLocator.persistence.hasProperty(SeenKey);
	}

	public bool ShouldAutoPop()
	{
		return AutoPop && !HasSeen();
	}

	/// <summary>
	/// Marks the message seen (the time, in seconds, is kept).
	/// </summary>
	public void RecordImpression()
	{
		ServiceLocator.persistence.setProperty(SeenKey, (ServiceLocator.time.gameTime / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
	}
}
