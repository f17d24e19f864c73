/*
 * Shows one reward tile in the level-up popup: a framed icon, a new-gear marker and an amount. The
 * fade-in and the asynchronous icon load can finish in either order. The sound and
 * Parent.OnItemFadedIn fire only once both are done, through the loadedItem and requestedFade
 * flags.
 */
using UnityEngine;

public class LevelUpRewardItem : MonoBehaviour
{
	public GameObject NewGearIcon;
	public GameObject IconRoot;
	public UILabel AmountLabel;

	protected InfluenceLevelUpPopup Parent;
	protected bool loadedItem = false;
	protected bool requestedFade = false;


	public void OnItemFadeInComplete()
	{
		// If the icon has not loaded yet, the flag is set and the icon callback re-enters this
		// method later.
		if( loadedItem )
		{
			ServiceLocator.SoundManager.PlayClip( "GM_xp_collect_rewards_appear_01" );
			
			Parent.OnItemFadedIn();
		}
		requestedFade = true;
	}


	public void Setup( InfluenceLevelUpPopup parent, int qty, string reward )
	{
		Parent = parent;
		
		GameObject et = ServiceLocator.EntityTemplates.getEntityTemplateByName(reward);
		AssetComponent asC = et.GetComponent<AssetComponent>();

		ServiceLocator.ResourceCache.Create( asC.FramedIcon, IconRoot, delegate(GameObject go) 
		{
			if( go != null )
			{
				IconRoot.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				// One below the amount label, so the count draws over the icon.
				go.GetComponent<UIWidget>().depth = AmountLabel.GetComponent<UIWidget>().depth - 1;

				loadedItem = true;
				if( requestedFade )
				{
					OnItemFadeInComplete();
				}
			}
		});

		if( GameState.Player.CanUseGear( reward ) )
		{
			NewGearIcon.SetActive(true);
		}
		else
		{
			NewGearIcon.SetActive(false);
		}
		
		// A single item shows no amount label.
		if( qty > 1 )
		{
			AmountLabel.text = "<" + qty.ToString("N0");
			AmountLabel.gameObject.SetActive(true);
		}
		else
		{
			AmountLabel.gameObject.SetActive(false);
		}
	}
}
