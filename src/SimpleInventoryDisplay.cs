/*
 * Shows one player resource as an icon and a whole-number label. Start loads the icon from the
 * entity template's asset, and Update rewrites the label only when the player's value changes.
 */
using UnityEngine;

public class SimpleInventoryDisplay : MonoBehaviour 
{
	public string EntityName;
	public UILabel ValueLabel;
	public GameObject IconRoot;
	
	/// <summary>
	/// Starts at double.MinValue, so the first Update call, made from Start, differs from it and
	/// fills the label.
	/// </summary>
	protected double m_lastDisplayedValue = double.MinValue;

	// Use this for initialization
	public void Start () 
	{
		GameObject template = ServiceLocator.EntityTemplates.getEntityTemplateByName(EntityName);
		AssetComponent ac = template.GetComponent<AssetComponent>();
		
		ServiceLocator.ResourceCache.Create(ac.Icon, IconRoot, (icon) =>
		{
			if (icon != null)
			{
				IconRoot.AddChild(icon);
				icon.transform.localPosition = Vector3.zero;
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIWidget>().depth = ValueLabel.GetComponent<UIWidget>().depth - 1;
			}
		});
		
		Update ();
	}
	
	// Update is called once per frame
	public void Update () 
	{
		double currentValue = GameState.Player.GetResourceValue(EntityName);
		if (currentValue != m_lastDisplayedValue)
		{
			m_lastDisplayedValue = currentValue;
			ValueLabel.text = ((int)m_lastDisplayedValue).ToString("N0");
		}
	}
}
