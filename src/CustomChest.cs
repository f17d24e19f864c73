/*
 * Builds a chest graphic from up to three icon parts (base, lid and overlay) that load
 * asynchronously. Each part stays hidden until all three load flags are set. CheckOnLoaded then
 * shows the parts together and calls the optional callback. A part with no icon name counts as
 * loaded at once. When a root object is assigned for a part, the loaded texture is copied into
 * that root; otherwise the loaded object itself is parented under DefaultContainer.
 */
using System;
using UnityEngine;

public class CustomChest : MonoBehaviour
{
	public GameObject DefaultContainer;

	public GameObject BaseRoot;

	public GameObject LidRoot;

	public GameObject OverlayRoot;

	[NonSerialized]
	public GameObject BaseIcon;

	[NonSerialized]
	public GameObject LidIcon;

	[NonSerialized]
	public GameObject OverlayIcon;

	/// <summary>
	/// Each flag turns true once its part has finished loading or has no icon configured;
	/// CheckOnLoaded waits for all three.
	/// </summary>
	protected bool isBaseLoaded;

	protected bool isLidLoaded;

	protected bool isOverlayLoaded;

	protected Callback onLoadedCallback;

	public void Init(ShopItemConfigurationComponent sic, Callback onLoaded = null)
	{
		onLoadedCallback = onLoaded;
		if (DefaultContainer == null)
		{
			DefaultContainer = base.gameObject;
		}
		if (!string.IsNullOrEmpty(sic.BaseIcon))
		{
			ServiceLocator.ResourceCache.Create(sic.BaseIcon, DefaultContainer, delegate(GameObject go)
			{
				// The flag is set before the null check, so a failed load still counts as finished
				// for the other parts.
				isBaseLoaded = true;
				if (go != null)
				{
					if (BaseRoot != null)
					{
						// When a root exists, the texture is copied into it and the loaded object
						// is destroyed; otherwise the loaded object itself becomes the icon.
						CopyTexture(go, BaseRoot);
						BaseIcon = BaseRoot;
						UnityEngine.Object.Destroy(go);
					}
					else
					{
						DefaultContainer.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						BaseIcon = go;
					}
					// The part stays hidden until CheckOnLoaded shows all parts together.
					BaseIcon.SetActive(value: false);
					CheckOnLoaded();
				}
				else
				{
					GameLog.warn("Failed to load " + sic.BaseIcon);
				}
			});
		}
		else
		{
			isBaseLoaded = true;
		}
		if (!string.IsNullOrEmpty(sic.LidIcon))
		{
			ServiceLocator.ResourceCache.Create(sic.LidIcon, DefaultContainer, delegate(GameObject go)
			{
				isLidLoaded = true;
				if (go != null)
				{
					if (LidRoot != null)
					{
						CopyTexture(go, LidRoot);
						LidIcon = LidRoot;
						UnityEngine.Object.Destroy(go);
					}
					else
					{
						DefaultContainer.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						LidIcon = go;
					}
					LidIcon.SetActive(value: false);
					CheckOnLoaded();
				}
				else
				{
					GameLog.warn("Failed to load " + sic.LidIcon);
				}
			});
		}
		else
		{
			isLidLoaded = true;
		}
		if (!string.IsNullOrEmpty(sic.OverlayIcon))
		{
			ServiceLocator.ResourceCache.Create(sic.OverlayIcon, DefaultContainer, delegate(GameObject go)
			{
				isOverlayLoaded = true;
				if (go != null)
				{
					if (OverlayRoot != null)
					{
						CopyTexture(go, OverlayRoot);
						OverlayIcon = OverlayRoot;
						UnityEngine.Object.Destroy(go);
					}
					else
					{
						DefaultContainer.AddChild(go);
						go.transform.localPosition = Vector3.zero;
						go.transform.localScale = Vector3.one;
						OverlayIcon = go;
					}
					OverlayIcon.SetActive(value: false);
					CheckOnLoaded();
				}
				else
				{
					GameLog.warn("Failed to load " + sic.OverlayIcon);
				}
			});
		}
		else
		{
			isOverlayLoaded = true;
		}
		// Covers the case where none of the three names is set, so the callback still fires.
		CheckOnLoaded();
	}

	public void CopyTexture(GameObject from, GameObject to)
	{
		UITexture component = to.GetComponent<UITexture>();
		// Width and height are saved and restored around the texture swap, so the root keeps its
		// layout size whatever texture comes in.
		int width = component.width;
		int height = component.height;
		component.mainTexture = from.GetComponent<UITexture>().mainTexture;
		component.width = width;
		component.height = height;
	}

	public void CheckOnLoaded()
	{
		if (isBaseLoaded && isLidLoaded && isOverlayLoaded)
		{
			if (BaseIcon != null)
			{
				BaseIcon.SetActive(value: true);
			}
			if (LidIcon != null)
			{
				LidIcon.SetActive(value: true);
			}
			if (OverlayIcon != null)
			{
				OverlayIcon.SetActive(value: true);
			}
			if (onLoadedCallback != null)
			{
				onLoadedCallback();
			}
		}
	}

	/// <summary>
	/// Stacks the parts upward from the given depth, so 10 puts the base at 10, the lid at 11 and
	/// the overlay at 12.
	/// </summary>
	public void SetDepth(int depth)
	{
		if (BaseIcon != null)
		{
			BaseIcon.GetComponent<UIWidget>().depth = depth;
		}
		if (LidIcon != null)
		{
			LidIcon.GetComponent<UIWidget>().depth = depth + 1;
		}
		if (OverlayIcon != null)
		{
			OverlayIcon.GetComponent<UIWidget>().depth = depth + 2;
		}
	}
}
