using System.Collections.Generic;
using System.Text;

/// <summary>
/// Developer popup listing the timings TimeTracker has measured (scene loads, init steps), one a
/// line, longest first.
/// </summary>
public class LoadTimesPopup : PopupBehavior
{
	public UILabel TimesLabel;

	public void Setup()
	{
		List<KeyValuePair<string, float>> times = new List<KeyValuePair<string, float>>(TimeTracker.DeltaTimes);
		times.Sort((a, b) => b.Value.CompareTo(a.Value));

		StringBuilder text = new StringBuilder();
		foreach (KeyValuePair<string, float> time in times)
		{
			text.Append(time.Key).Append(": ").Append(time.Value.ToString("N0")).Append(" ms\n");
		}
		TimesLabel.text = text.ToString().TrimEnd('\n');

		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
