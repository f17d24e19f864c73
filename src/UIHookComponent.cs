using System.Collections.Generic;

/// <summary>
/// A tutorial script: the hints ("UIHooks") UIHookManager shows in order.
/// </summary>
public class UIHookComponent : BaseComponent
{
	public UIHookElement[] UIHooks = new UIHookElement[0];

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		base.InitializeComponent(entityName, componentData);

		List<UIHookElement> hooks = new List<UIHookElement>();
		List<object> raw = componentData.ContainsKey("UIHooks") ? componentData["UIHooks"] as List<object> : null;
		if (raw != null)
		{
			foreach (object entry in raw)
			{
				Dictionary<string, object> data = entry as Dictionary<string, object>;
				if (data != null)
				{
					UIHookElement hook = new UIHookElement();
					hook.Initialize(data);
					hooks.Add(hook);
				}
			}
		}
		UIHooks = hooks.ToArray();
	}
}
