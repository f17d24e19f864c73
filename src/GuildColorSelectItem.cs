/*
 * One colour swatch in the guild sigil editor. Setup tints it with a hex colour and stores the
 * handler, which OnItemClicked calls with this item.
 */
using UnityEngine;

public class GuildColorSelectItem : MonoBehaviour 
{
	public UISprite Swatch;
	public GameObject SelectedRimGO;	

	protected GuildColorItemClickHandler ClickCallback;
	/// <summary>
	/// Keeps the hex string that the parent panel compares with the sigil's colours.
	/// </summary>
	public string ColorSwatch;
	
	public void Setup(string color, GuildColorItemClickHandler onClicked)
	{
		ClickCallback = onClicked;
		ColorSwatch = color;
		
		Swatch.color = Util.HexToColor(color);

		// All four button states get the swatch colour, so hover and press do not change its tint.
		GetComponent<UIButton>().defaultColor = 
			GetComponent<UIButton>().hover = 
			GetComponent<UIButton>().pressed =
			GetComponent<UIButton>().disabledColor = Swatch.color; 
	}
	
	public void SetSelected(bool selected)
	{
		if (selected) 
		{
			SelectedRimGO.SetActive(true);
		}
		else 
		{
			SelectedRimGO.SetActive(false);
		}
	}

	public void OnItemClicked()
	{
		if (ClickCallback != null)
		{
			ClickCallback(this);
		}
	}
}
