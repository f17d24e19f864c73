using UnityEngine;

/// <summary>
/// Base of the building info popups: the building's name, description and icon, and a capacity
/// line that each subclass fills from its component (then calls OnPopupReady; the base Init never
/// does).
/// </summary>
public class InfoPopup : PopupBehavior
{
	public UILabel Title;

	public UILabel Description;

	public UILabel Capacity;

	public GameObject IconContainer;

	protected double currentValue;

	protected double capacityValue;

	public virtual void Init(string entityId, GameObject entityTemplate, EntityPersistentData persistentData)
	{
		string entityTemplateId = entityTemplate.GetEntityTemplateId();
		Title.text = JB.Loc(entityTemplateId + "_title", "Buildings");
		Description.text = JB.Loc(entityTemplateId + "_desc", "Buildings");
		Capacity.text = string.Empty;

		SetIcon(entityTemplate);
	}

	protected void SetIcon(GameObject entityTemplate)
	{
		AssetComponent asset = entityTemplate.GetComponent<AssetComponent>();
		if (asset == null)
		{
			GameLog.warn("No icon for " + entityTemplate.GetEntityTemplateId());
			return;
		}

		ServiceLocator.ResourceCache.Create(asset.Icon, IconContainer, go =>
		{
			if (go != null)
			{
				IconContainer.AddChild(go);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;

				UIWidget widget = go.GetComponent<UIWidget>();
				if (widget != null)
				{
					widget.MakePixelPerfect();
					widget.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
					widget.width = 110;
					widget.height = 110;
					widget.depth = 10;
				}
			}
		}, false);
	}
}
