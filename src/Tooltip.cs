/*
 * Keeps one shared tooltip, created lazily from the Tooltip prefab under the UI root and driven
 * through static methods. AddListener makes a target's click a toggle: the first click sends the
 * target a ShowTooltip message, and a second click or a click on the tooltip hides it. Show raises
 * the tooltip above the current popup, places it and fades it in. Hide fades it out and
 * deactivates Root 0.2 seconds later.
 */
using System;

public class Tooltip : UnityEngine.MonoBehaviour
{
	public static Tooltip instance;

	public UnityEngine.GameObject Root;

	public UILabel Text;

	public TweenAlpha TweenAlpha;

	public TweenScale TweenScale;

	public const float HOLD_TIME = 0.3f;

	protected UnityEngine.GameObject currentTarget;

	private bool showing;

	public static void Init()
	{
		if (Tooltip.instance == null)
		{
			UnityEngine.GameObject gameObject = ServiceLocator.ResourceCache.FetchPrefabFromDisk("Tooltip");
			Tooltip.instance = gameObject.GetComponent<Tooltip>();
			ServiceLocator.UIManager.UIRoot.AddChild(gameObject);
			gameObject.transform.localScale = UnityEngine.Vector3.one;
		}
	}

	public static void Show(string text, UnityEngine.GameObject target = null, float offset = 0f, bool enableBoxCollider = true)
	{
		Tooltip.Init();
		Tooltip.instance.gameObject.SetActive(true);
		if (Tooltip.instance.gameObject.HasComponent<UnityEngine.BoxCollider>())
		{
			Tooltip.instance.gameObject.GetComponent<UnityEngine.BoxCollider>().enabled = enableBoxCollider;
		}
		PopupBehavior currentPopup = ServiceLocator.UIManager.CurrentPopup;
		int num = (!(currentPopup != null)) ? 0 : currentPopup.Depth;
		int num2 = (int)((float)num + 5f);
		// The panel ends up at the current popup's depth plus 5, or at 5 with no popup.
		// AdjustDepth takes a delta, so with a popup at depth 20 and the panel at 3 everything
		// shifts by 22.
		NGUITools.AdjustDepth(Tooltip.instance.gameObject, num2 - Tooltip.instance.GetComponent<UIPanel>().depth);
		Tooltip.instance.Root.SetActive(true);
		Tooltip.instance.Text.text = text;
		if (target != null)
		{
			UnityEngine.Vector3 position = target.transform.position;
			position.z = 0f;
			Tooltip.instance.gameObject.transform.position = position;
		}
		else
		{
			// Without a target the tooltip goes to half the active width and height in local
			// space, e.g. (512, 384) for 1024 by 768.
			Tooltip.instance.gameObject.transform.localPosition = new UnityEngine.Vector3((float)ServiceLocator.UIManager.ActiveWidth / 2f, (float)ServiceLocator.UIManager.ActiveHeight / 2f, 0f);
		}
		// The offset is added to the local x after either placement.
		Tooltip.instance.gameObject.transform.setLocalX(Tooltip.instance.gameObject.transform.localPosition.x + offset);
		Tooltip.instance.TweenAlpha.PlayForward();
	}

	public static void Hide()
	{
		if (Tooltip.instance == null)
		{
			return;
		}
		Tooltip.instance.TweenAlpha.PlayReverse();
		// Root is deactivated 0.2 seconds later so the reverse fade can play first; Show
		// reactivates it.
		Tooltip.instance.SetTimeout(0.2f, new TimeoutHandler(Tooltip.instance.OnHide));
	}

	public static void AddListener(UnityEngine.GameObject target)
	{
		// Any target that already has a UIEventListener is left unchanged.
		if (target.HasComponent<UIEventListener>())
		{
			return;
		}
		Tooltip.Init();
		UIEventListener uieventListener = UIEventListener.Get(target);
		uieventListener.onClick = (UIEventListener.VoidDelegate)Delegate.Combine(uieventListener.onClick, new UIEventListener.VoidDelegate(Tooltip.instance.OnTargetClick));
		UIEventListener uieventListener2 = UIEventListener.Get(Tooltip.instance.gameObject);
		uieventListener2.onClick = (UIEventListener.VoidDelegate)Delegate.Combine(uieventListener2.onClick, new UIEventListener.VoidDelegate(Tooltip.instance.OnTooltipClick));
	}

	protected void OnTooltipClick(UnityEngine.GameObject target)
	{
		this.showing = false;
		Tooltip.Hide();
	}

	protected void OnTargetClick(UnityEngine.GameObject target)
	{
		// The showing flag is shared by all targets, so clicking a second target while a tooltip
		// is shown hides it rather than switching to the new target.
		if (!this.showing)
		{
			this.showing = true;
			this.currentTarget = target;
			Tooltip.instance.OnTimeout();
		}
		else
		{
			this.showing = false;
			this.currentTarget = null;
			Tooltip.Hide();
		}
	}

	protected void OnTargetPress(UnityEngine.GameObject target, bool isPressed)
	{
		if (isPressed)
		{
			this.currentTarget = target;
			this.SetTimeout(0.3f, new TimeoutHandler(this.OnTimeout));
		}
		else
		{
			this.currentTarget = null;
			Tooltip.Hide();
		}
	}

	protected void OnTimeout()
	{
		// currentTarget is cleared after sending, so the message goes out once for each target
		// that is set.
		if (this.currentTarget != null)
		{
			this.currentTarget.SendMessage("ShowTooltip");
			this.currentTarget = null;
		}
	}

	protected void OnHide()
	{
		this.Root.SetActive(false);
	}

	protected void DoNothing()
	{
	}
}
