/*
 * Shows an unlockable. Setup hides all unlock rows, then fills either the single UnlockRoot label
 * or one row for each entry in item.Labels, and loads an icon under IconAnchor asynchronously.
 */
using System;

public class UnlockableItem : UnityEngine.MonoBehaviour
{
	public UnityEngine.GameObject UnlockRoot;

	public UILabel UnlockLabel;

	public UnityEngine.GameObject[] UnlockRoots;

	public UILabel[] UnlockLabels;

	public UnityEngine.GameObject IconAnchor;

	[NonSerialized]
	public Unlockable Item;

	public void Setup(Unlockable item, float itemScale)
	{
		this.Item = item;
		this.UnlockRoot.SetActive(false);
		foreach (UnityEngine.GameObject gameObject in this.UnlockRoots)
		{
			gameObject.SetActive(false);
		}
		// Each label uses its key with a quantity parameter when LocalizationQuantity is above 0,
		// and the plain key otherwise.
		if (item.Labels.Count == 0)
		{
			this.UnlockRoot.SetActive(true);
			if (item.LocalizationQuantity > 0)
			{
				this.UnlockLabel.text = JB.LocWithParams(item.LocalizationKey, Hash.Create(new object[]
				{
					"quantity",
					item.LocalizationQuantity.ToString("N0")
				}));
			}
			else
			{
				this.UnlockLabel.text = JB.Loc(item.LocalizationKey);
			}
		}
		else
		{
			for (int j = 0; j < item.Labels.Count; j++)
			{
				// Labels beyond the number of UnlockLabels are dropped, so 5 labels with 3 slots
				// show only the first 3.
				if (j >= this.UnlockLabels.Length)
				{
					break;
				}
				this.UnlockRoots[j].SetActive(true);
				UnlockableElement unlockableElement = item.Labels[j];
				if (unlockableElement.LocalizationQuantity > 0)
				{
					this.UnlockLabels[j].text = JB.LocWithParams(unlockableElement.LocalizationKey, Hash.Create(new object[]
					{
						"quantity",
						unlockableElement.LocalizationQuantity.ToString("N0")
					}));
				}
				else
				{
					this.UnlockLabels[j].text = JB.Loc(unlockableElement.LocalizationKey);
				}
			}
		}
		// A template without an AssetComponent gets no icon; when no template is found, the id
		// itself is loaded as the resource.
		UnityEngine.GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(item.EntityTemplateId, true);
		if (entityTemplateByName != null)
		{
			AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
			if (component != null)
			{
				ServiceLocator.ResourceCache.Create(component.Icon, this.gameObject, delegate(UnityEngine.GameObject go)
				{
					if (go == null)
					{
						return;
					}
					// this == null is true once this Unity object has been destroyed, and the
					// loaded icon is then destroyed instead of being attached.
					if (this == null)
					{
						UnityEngine.Object.Destroy(go);
						return;
					}
					this.IconAnchor.AddChild(go);
					// MakePixelPerfect runs first so that the position and itemScale set after it
					// are the values kept; a scale of 0.5 draws the icon at half its native size.
					go.GetComponent<UIWidget>().MakePixelPerfect();
					go.transform.localPosition = UnityEngine.Vector3.zero;
					go.transform.localScale = new UnityEngine.Vector3(itemScale, itemScale, 1f);
					// The icon shares the depth of UnlockLabel.
					go.GetComponent<UIWidget>().depth = this.UnlockLabel.depth;
				}, false);
			}
		}
		else
		{
			ServiceLocator.ResourceCache.Create(item.EntityTemplateId, this.gameObject, delegate(UnityEngine.GameObject go)
			{
				if (go == null)
				{
					return;
				}
				if (this == null)
				{
					UnityEngine.Object.Destroy(go);
					return;
				}
				this.IconAnchor.AddChild(go);
				go.transform.localPosition = UnityEngine.Vector3.zero;
				go.transform.localScale = UnityEngine.Vector3.one;
				go.GetComponent<UIWidget>().depth = this.UnlockLabel.depth;
			}, false);
		}
	}
}
