/*
 * Fills one row of the modifier selection popup, or a no-modifier row when the id is null or
 * empty, and forwards its click with that id to the parent popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnchantmentModifierItem : MonoBehaviour
{
	#region Public vars
	public UILabel Title;
	public UILabel Description;
	public UILabel Amount;
	public GameObject Icon;
	public GameObject NoModifierIcon;
	public UILabel NoModifierLabel;
	public GameObject BuyButton;
	public GameObject CostIcon;
	public UILabel CostLabel;
	#endregion  

	#region Protected vars
	protected string ModifierId;
	protected EnchantmentModifierPopup Parent;
	#endregion

	#region Public methods
	public void Setup(string modifierId, EnchantmentModifierPopup parent)
	{
		this.ModifierId = modifierId;
		this.Parent = parent;
		// Every field is cleared first, so a reused row keeps nothing from a previous id.
		this.Title.text = string.Empty;
		this.Description.text = string.Empty;
		this.Amount.text = string.Empty;
		this.Icon.SetActive(false);
		this.NoModifierIcon.SetActive(false);
		this.NoModifierLabel.text = string.Empty;
		this.BuyButton.SetActive(false);

		if (!string.IsNullOrEmpty(modifierId))
		{
			this.Title.text = JB.Loc(modifierId + "_title", "Resources");
			this.Description.text = JB.Loc(modifierId + "_desc", "Resources");
			this.Amount.text = "x" + GameState.Player.GetResourceValue(modifierId).ToString("N0");
			this.Icon.SetActive(true);

			GameObject entity = ServiceLocator.EntityTemplates.getEntityTemplateByName(modifierId);
			AssetComponent component = entity.GetComponent<AssetComponent>();
			ServiceLocator.ResourceCache.Create(component.Icon, this.Icon, delegate(GameObject icon)
			{
				this.Icon.AddChild(icon);
				icon.transform.localPosition = new Vector3(-1.26f, 1f, 0f);
				icon.transform.localScale = Vector3.one;
				icon.GetComponent<UIWidget>().MakePixelPerfect();
				icon.GetComponent<UIWidget>().width = 90;
				icon.GetComponent<UIWidget>().height = 90;
				icon.GetComponent<UIWidget>().depth = this.Icon.GetComponent<UIWidget>().depth + 1;
			});

			// The buy button appears only when none are owned and a ShopComponent exists, and it
			// shows just the first cost entry's amount and resource icon.
			if (GameState.Player.GetResourceValue(modifierId) == 0)
			{
				ShopComponent sc = entity.GetComponent<ShopComponent>();

				if (sc != null)
				{
					Dictionary<string,int> costs = sc.ShopRequirements.GetConsumeAmounts("Purchase", null);

					foreach (KeyValuePair<string, int> kvp in costs)
					{
						this.BuyButton.SetActive(true);
						this.CostLabel.text = kvp.Value.ToString("N0");
						this.CostIcon.LoadResourceIcon(kvp.Key);
						
						break;
					}
				}
			}
		}
		else
		{
			this.NoModifierLabel.text = JB.Loc("no_modifier");
			this.NoModifierIcon.SetActive(true);
		}
	}

	public void OnModifierClicked()
	{
		// Passes the stored id, which is null or empty for the no-modifier row, to the parent.
		this.Parent.OnModifierClicked(this.ModifierId);
	}
	#endregion
}
