using System.Collections.Generic;

/// <summary>
/// An item that changes an enchantment (a catalyst or a shield): its buffs, read like
/// GlobalBuffComponent's from "Effects": {context: [buff, ...]}.
/// </summary>
public class EnchantmentModifierComponent : BaseComponent
{
	public Buff[] Buffs;

	public override void InitializeComponent(string entityName, Dictionary<string, object> componentData)
	{
		List<Buff> buffList = new List<Buff>();
		Dictionary<string, object> effects = componentData.GetSubtree("Effects");
		if (effects != null)
		{
			foreach (KeyValuePair<string, object> pair in effects)
			{
				List<object> list = pair.Value as List<object>;
				if (list == null)
				{
					continue;
				}
				foreach (object entry in list)
				{
					Dictionary<string, object> definition = entry as Dictionary<string, object>;
					if (definition != null)
					{
						buffList.Add(Buff.LoadBuff(pair.Key, definition));
					}
				}
			}
		}
		Buffs = buffList.ToArray();

		base.InitializeComponent(entityName, componentData);
	}
}
