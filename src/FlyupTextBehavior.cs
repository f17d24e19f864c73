/*
 * Shows a short-lived floating message, optionally with an icon, that fades out and then asks the
 * UI manager to remove it. Init sets both labels to the same text and colour and starts the fade.
 * On the gameboard it also enlarges the font and makes the labels rise. iTween runs each tween by
 * calling the named update method on this object every frame with the interpolated value. When the
 * fade completes, its callback hands cleanup to the manager.
 */
using System.Collections;
using UnityEngine;

public class FlyupTextBehavior : MonoBehaviour
{
	public static Color DEFAULT = Color.white;

	public static Color ERROR = new Color(233f / 255f, 57f / 255f, 16f / 255f);

	public static Color DESATURATED = new Color(0.49019608f, 0.49019608f, 0.49019608f);

	public static Color GOLD = new Color(1f, 0.8f, 0.2f);

	public UILabel Text;

	public UILabel BackupText;

	public UISprite Background;

	public UIWidget IconSprite;

	public GameObject IconRoot;

	protected UIManager Manager;

	protected UIPanel Panel;

	protected bool onGameboard;

	protected float startY = -1f;

	protected float endY = -1f;

	/// <summary>
	/// onGameboard is set before StartAlphaFade so that the fade picks the shorter gameboard
	/// duration. Panel is fetched here so that FlyupAlphaUpdate can fade the whole panel when one
	/// exists.
	/// </summary>
	public void Init(UIManager manager, string text, Color color, bool isOnGameboard = false)
	{
		Manager = manager;
		Panel = base.gameObject.GetComponent<UIPanel>();
		Text.text = text;
		Text.color = color;
		BackupText.color = color;
		BackupText.text = text;
		onGameboard = isOnGameboard;
		StartAlphaFade();
		if (onGameboard)
		{
			Text.fontSize = 40;
			BackupText.fontSize = 40;
			StartPositionTween();
		}
	}

	/// <summary>
	/// Picks the first match: a hero chiclet when the template has statistics, else its Icon, else
	/// its FramedIcon. Each icon is drawn one depth above Text and stored in IconSprite, so the
	/// fade covers it too. The asset branches load through a callback, so IconSprite stays unset
	/// until that callback runs.
	/// </summary>
	public void LoadResource(string resource)
	{
		GameObject entityTemplateByName = ServiceLocator.EntityTemplates.getEntityTemplateByName(resource);
		AssetComponent component = entityTemplateByName.GetComponent<AssetComponent>();
		StatisticsComponent component2 = entityTemplateByName.GetComponent<StatisticsComponent>();
		if (component2 != null)
		{
			GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("HeroChiclet");
			gameObject.GetComponent<HeroChiclet>().InitWithStatsComp(component2);
			gameObject.GetComponent<HeroChiclet>().Border.gameObject.SetActive(value: false);
			IconRoot.AddChild(gameObject);
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localScale = new Vector3(0.46f, 0.46f, 1f);
			gameObject.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
			gameObject.GetComponent<UIWidget>().SetWidth(45);
			gameObject.GetComponent<UIWidget>().depth = Text.GetComponent<UIWidget>().depth + 1;
			IconSprite = gameObject.GetComponent<UIWidget>();
		}
		else if (!string.IsNullOrEmpty(component.Icon))
		{
			ServiceLocator.ResourceCache.Create(component.Icon, IconRoot, delegate(GameObject icon)
			{
				if (!(icon == null))
				{
					IconRoot.AddChild(icon);
					icon.transform.localPosition = Vector3.zero;
					icon.transform.localScale = Vector3.one;
					icon.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
					// The upgrade-materials icon keeps its own width; every other Icon is forced
					// to 45 wide.
					if (resource != "e_resource_upgradematerials")
					{
						icon.GetComponent<UIWidget>().SetWidth(45);
					}
					icon.GetComponent<UIWidget>().depth = Text.GetComponent<UIWidget>().depth + 1;
					IconSprite = icon.GetComponent<UIWidget>();
				}
			});
		}
		else if (!string.IsNullOrEmpty(component.FramedIcon))
		{
			ServiceLocator.ResourceCache.Create(component.FramedIcon, IconRoot, delegate(GameObject icon)
			{
				if (!(icon == null))
				{
					IconRoot.AddChild(icon);
					icon.transform.localScale = Vector3.one;
					icon.transform.localPosition = Vector3.zero;
					icon.GetComponent<UIWidget>().keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
					icon.GetComponent<UIWidget>().SetWidth(45);
					icon.GetComponent<UIWidget>().depth = Text.GetComponent<UIWidget>().depth + 1;
					IconSprite = icon.GetComponent<UIWidget>();
				}
			});
		}
	}

	/// <summary>
	/// Holds full opacity for 1 s, then fades from 1 to 0 over 0.5 s on the gameboard or 1.5 s
	/// elsewhere. The text is therefore gone 1.5 s or 2.5 s after starting.
	/// </summary>
	public void StartAlphaFade()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = 1f;
		hashtable["delay"] = 1f;
		hashtable["to"] = 0f;
		hashtable["time"] = (onGameboard ? 0.5f : 1.5f);
		hashtable["OnUpdateTarget"] = base.gameObject;
		hashtable["OnUpdate"] = "FlyupAlphaUpdate";
		hashtable["OnCompleteTarget"] = base.gameObject;
		hashtable["OnComplete"] = "FlyupAlphaCallback";
		hashtable["easetype"] = iTween.EaseType.easeInQuint;
		iTween.ValueTo(base.gameObject, hashtable);
	}

	/// <summary>
	/// A panel's alpha fades all of its children at once, so the per-widget fades are skipped when
	/// a panel exists. Otherwise each widget keeps its RGB and takes the new alpha.
	/// </summary>
	protected void FlyupAlphaUpdate(float alpha)
	{
		if (Panel != null)
		{
			Panel.alpha = alpha;
			return;
		}
		Text.color = new Color(Text.color.r, Text.color.g, Text.color.b, alpha);
		BackupText.color = new Color(BackupText.color.r, BackupText.color.g, BackupText.color.b, alpha);
		if (Background != null)
		{
			Background.color = new Color(Background.color.r, Background.color.g, Background.color.b, alpha);
		}
		if (IconSprite != null)
		{
			IconSprite.color = new Color(IconSprite.color.r, IconSprite.color.g, IconSprite.color.b, alpha);
		}
	}

	protected void FlyupAlphaCallback()
	{
		if (onGameboard)
		{
			Manager.CleanUpGameboardFlyup();
		}
		else
		{
			Manager.CleanUpFlyup();
		}
	}

	/// <summary>
	/// Lifts both labels from local y 0 to 50 over 1.5 s, the same total time as the gameboard
	/// fade.
	/// </summary>
	public void StartPositionTween()
	{
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = 0f;
		hashtable["to"] = 50f;
		hashtable["time"] = 1.5f;
		hashtable["OnUpdateTarget"] = base.gameObject;
		hashtable["OnUpdate"] = "FlyupPositionUpdate";
		hashtable["easetype"] = "easeOutQuad";
		iTween.ValueTo(base.gameObject, hashtable);
	}

	/// <summary>
	/// BackupText copies Text's x and z so it stays aligned with Text.
	/// </summary>
	public void FlyupPositionUpdate(float pos)
	{
		Vector3 localPosition = Text.gameObject.transform.localPosition;
		Text.gameObject.transform.localPosition = new Vector3(localPosition.x, pos, localPosition.z);
		BackupText.gameObject.transform.localPosition = new Vector3(localPosition.x, pos, localPosition.z);
	}

	/// <summary>
	/// Each call lifts the whole flyup 38 units over 0.25 s. startY and endY both start at -1, so
	/// the snap is skipped only on the first call. After that, the object jumps to the previous
	/// target before the new scroll begins. This makes quick repeats stack exactly: starting from y
	/// 0, two calls end at 38 and then 76.
	/// </summary>
	public void StartScrollUpTween()
	{
		if (endY != startY)
		{
			Vector3 localPosition = base.gameObject.transform.localPosition;
			base.gameObject.transform.localPosition = new Vector3(localPosition.x, endY, localPosition.z);
		}
		startY = base.gameObject.transform.localPosition.y;
		endY = startY + 38f;
		Hashtable hashtable = new Hashtable();
		hashtable["from"] = startY;
		hashtable["to"] = endY;
		hashtable["time"] = 0.25f;
		hashtable["OnUpdateTarget"] = base.gameObject;
		hashtable["OnUpdate"] = "ScrollPositionUpdate";
		hashtable["easetype"] = "easeOutQuad";
		iTween.ValueTo(base.gameObject, hashtable);
	}

	public void ScrollPositionUpdate(float pos)
	{
		Vector3 localPosition = base.gameObject.transform.localPosition;
		base.gameObject.transform.localPosition = new Vector3(localPosition.x, pos, localPosition.z);
	}
}
