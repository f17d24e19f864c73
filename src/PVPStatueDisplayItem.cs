using UnityEngine;

/// <summary>
/// One row of the statue bonuses shown before a PvP fight: the summed bonus to one attribute,
/// with the attack or defense statue icon.
/// </summary>
public class PVPStatueDisplayItem : MonoBehaviour
{
	public UILabel AmountLabel;

	public UILabel AttributeLabel;

	public GameObject IconContainer;

	public void Setup(float amount, string attribute, string iconName)
	{
		// Statue buffs are shares (0.1 is 10%).
		string text = (amount * 100f).ToString("N0") + "%";
		AmountLabel.text = amount >= 0 ? "+" + text : text;

		string friendlyName = StatisticsComponent.StatFriendlyName(attribute);
		AttributeLabel.text = string.IsNullOrEmpty(friendlyName) ? attribute : friendlyName;

		IconContainer.DestroyAllChildren();
		ServiceLocator.ResourceCache.Create(iconName, IconContainer, go =>
		{
			if (go != null)
			{
				IconContainer.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
			}
		});
	}
}
