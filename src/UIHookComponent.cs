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

		UIHooks = componentData.LoadList("UIHooks", delegate(Dictionary<string, object> data)
		{
			UIHookElement hook = new UIHookElement();
			hook.Initialize(data);
			return hook;
		}).ToArray();
	}
}
