/*
 * Ultimate-tier shop tile: it plays the ultimate open animation and fills its icon slots from the
 * facade icons.
 */
using UnityEngine;

public class UltimateShopItemEntry : SimpleShopItemEntry 
{
	public GameObject[] standardItems;
	public GameObject chaseItem;
	
	protected override int openItemAnimKey
	{
		get { return OPEN_ANIM_ULTIMATE; }
	}
	
	protected override void InitUI()
	{
		base.InitUI();
		
		// Set up icons
		if (sic != null && sic.facadeIcons != null)
		{
			// Chase icons go to chaseItem; the others fill standardItems in order.
			int index = 0;
			foreach (var fi in sic.facadeIcons) {
				if (fi.chaseItem) {
					Create(fi.iconName, chaseItem, 2);
				} else {
					Create(fi.iconName, standardItems[index], 2);
					++index;
				}
			}
		}
	}
}
