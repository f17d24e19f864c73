/*
 * Shows one reward in a loot popup. Setup loads the reward's framed icon asynchronously under
 * IconRoot and writes the quantity, while FadeIn enables the alpha and scale tweens that reveal
 * it.
 */
using UnityEngine;

public class PvpRewardItem : MonoBehaviour
{
	public UILabel AmountLabel;

	public GameObject IconRoot;
	
	public TweenAlpha AlphaTween;
	
	public TweenScale ScaleTween;
	
	protected PvpVictoryPopupWithLoot Parent;
	
	protected bool loadedItem;

	protected bool requestedFade;
	
	public void FadeIn()
	{
		AlphaTween.enabled = true;
		
		ScaleTween.enabled = true;
	}
	
	public void TweenInComplete()
	{
		ServiceLocator.SoundManager.PlayClip( "GM_xp_collect_rewards_appear_01" );
	}
	
	/// <summary>
	/// The reward string is used as an entity template name, and that template's AssetComponent
	/// supplies the icon to load.
	/// </summary>
	public void Setup( PvpVictoryPopupWithLoot parent, int qty, string reward )
	{
		this.Parent = parent;
		
		GameObject itemTemplate = ServiceLocator.EntityTemplates.getEntityTemplateByName( reward );
		
		AssetComponent assetComp = itemTemplate.GetComponent<AssetComponent>();
		
		ServiceLocator.ResourceCache.Create( assetComp.FramedIcon, this.IconRoot, delegate ( GameObject go) 
		{
			if( go != null )
			{
				this.IconRoot.AddChild( go );
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				// The icon sits one depth below the amount label so the quantity text draws on top
				// of it.
				go.GetComponent<UIWidget>().depth = this.AmountLabel.GetComponent<UIWidget>().depth - 1;
				loadedItem = true;
			}
		}
		);
		
		// The quantity is grouped with N0 after the "<" prefix, so 1500 becomes "<1,500".
		AmountLabel.text = "<" + qty.ToString( "N0" );
		
		AmountLabel.gameObject.SetActive( true );
	}
}
