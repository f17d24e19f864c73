using UnityEngine;

/// <summary>
/// The general message popup: a title, a body and one button (or two, for the choice, buy and
/// sell forms). A button closes the popup and then calls its target's method by name, like
/// TwoButtonPopup. It also serves as the root screen's panic popup, which lives outside UIManager.
/// </summary>
public class OneButtonPopup : PopupBehavior
{
	public UILabel TitleLabel;

	public UILabel BodyLabel;

	public UILabel SubBodyLabel;

	public UILabel ButtonLabel;

	public UILabel Button2Label;

	public UILabel PriceLabel;

	public UILabel SellAmountLabel;

	public UILabel SellAmount2Label;

	public GameObject Button1;

	public GameObject Button2;

	public GameObject CloseButton;

	public GameObject PriceRoot;

	public GameObject PriceIcon;

	public GameObject SellAmountRoot;

	public GameObject SellAmountIcon;

	public GameObject SellAmount2Root;

	public GameObject SellAmount2Icon;

	protected EventDelegate eDel;

	protected EventDelegate eDel2;

	/// <summary>
	/// A message with one button; the button calls callback on target (either may be null, the
	/// button then only closes the popup).
	/// </summary>
	public void Setup(string title, string body, string buttonText = null, MonoBehaviour target = null, string callback = null, bool showCloseButton = true)
	{
		Show(title, body, string.Empty);
		SetButton1(string.IsNullOrEmpty(buttonText) ? JB.Loc("button_label_ok") : buttonText, MakeDelegate(target, callback));
		SetButton2(null, null);
		SetCloseButton(showCloseButton);
		Ready();
	}

	/// <summary>
	/// A choice between two buttons, each calling its own method on target (null: only closes).
	/// </summary>
	public void Setup2Buttons(string title, string body, string button1Text, string button2Text, MonoBehaviour target, string callback1, string callback2)
	{
		Show(title, body, string.Empty);
		SetButton1(button1Text, MakeDelegate(target, callback1));
		SetButton2(button2Text, MakeDelegate(target, callback2));
		SetCloseButton(true);
		Ready();
	}

	/// <summary>
	/// A purchase confirmation: the button shows the cost in the given resource and runs del.
	/// </summary>
	public void SetupBuy(string title, string body, string costText, EventDelegate del, string resource)
	{
		Show(title, body, string.Empty);
		SetButton1(string.Empty, del);
		SetButton2(null, null);
		SetCost(costText, resource);
		SetCloseButton(true);
		Ready();
	}

	/// <summary>
	/// Confirms spending amount of resource (e.g. one statue power-up) on callback of target.
	/// </summary>
	public void SetupForPurchaseConfirm(string title, string body, string resource, int amount, MonoBehaviour target, string callback, bool showCloseButton)
	{
		Show(title, body, string.Empty);
		SetButton1(JB.Loc("button_label_ok"), MakeDelegate(target, callback));
		SetButton2(null, null);
		SetCost(amount.ToString("N0"), resource);
		SetCloseButton(showCloseButton);
		Ready();
	}

	/// <summary>
	/// Offers amount of resource for something given up: the main button (sellText) calls callback
	/// on target, the second one (keepText) only closes.
	/// </summary>
	public void SetupSell(string title, string body, string body2, double amount, string keepText, string resource, string sellText, MonoBehaviour target, string callback)
	{
		Show(title, body, body2);
		SetAmount(SellAmountRoot, SellAmountIcon, SellAmountLabel, amount, resource);
		SetAmount(SellAmount2Root, SellAmount2Icon, SellAmount2Label, 0, null);
		SetButton1(sellText, MakeDelegate(target, callback));
		SetButton2(keepText, null);
		SetCloseButton(true);
		Ready();
	}

	/// <summary>
	/// SetupSell with two amounts, e.g. coins and materials refunded together.
	/// </summary>
	public void SetupSell(string title, string body, string body2, double amount, string resource, double amount2, string resource2, string keepText, string sellText, MonoBehaviour target, string callback)
	{
		Show(title, body, body2);
		SetAmount(SellAmountRoot, SellAmountIcon, SellAmountLabel, amount, resource);
		SetAmount(SellAmount2Root, SellAmount2Icon, SellAmount2Label, amount2, resource2);
		SetButton1(sellText, MakeDelegate(target, callback));
		SetButton2(keepText, null);
		SetCloseButton(true);
		Ready();
	}

	/// <summary>
	/// The main button.
	/// </summary>
	public virtual void Confirm()
	{
		Choose(eDel);
	}

	/// <summary>
	/// The second button of the two-button forms.
	/// </summary>
	public void OnButton2()
	{
		Choose(eDel2);
	}

	protected void Choose(EventDelegate del)
	{
		RefocusOnBuilding = false;

		// The popup is closed before the callback runs, so the callback may open another popup.
		if (IsPanicPopup)
		{
			gameObject.SetActive(false);
		}
		else
		{
			Close();
		}

		if (del != null && del.isValid)
		{
			del.Execute();
		}
	}

	/// <summary>
	/// The root screen's panic popup is switched on directly rather than opened by UIManager.
	/// </summary>
	protected bool IsPanicPopup
	{
		get
		{
			return ServiceLocator.RootScreen != null && ServiceLocator.RootScreen.PanicPopup == gameObject;
		}
	}

	protected void Show(string title, string body, string body2)
	{
		TitleLabel.text = title ?? string.Empty;
		BodyLabel.text = body ?? string.Empty;
		if (SubBodyLabel != null)
		{
			SubBodyLabel.text = body2 ?? string.Empty;
			SubBodyLabel.gameObject.SetActive(!string.IsNullOrEmpty(body2));
		}
		if (PriceRoot != null)
		{
			PriceRoot.SetActive(false);
		}
		if (SellAmountRoot != null)
		{
			SellAmountRoot.SetActive(false);
		}
		if (SellAmount2Root != null)
		{
			SellAmount2Root.SetActive(false);
		}
	}

	protected EventDelegate MakeDelegate(MonoBehaviour target, string callback)
	{
		if (target == null || string.IsNullOrEmpty(callback))
		{
			return null;
		}
		return new EventDelegate(target, callback);
	}

	protected void SetButton1(string text, EventDelegate del)
	{
		eDel = del;
		ButtonLabel.text = text ?? string.Empty;
		if (Button1 != null)
		{
			Button1.SetActive(true);
		}
	}

	protected void SetButton2(string text, EventDelegate del)
	{
		eDel2 = del;
		bool shown = text != null;
		if (Button2Label != null)
		{
			Button2Label.text = text ?? string.Empty;
			Button2Label.gameObject.SetActive(shown);
		}
		if (Button2 != null)
		{
			Button2.SetActive(shown);
		}
	}

	protected void SetCloseButton(bool shown)
	{
		if (CloseButton != null)
		{
			CloseButton.SetActive(shown);
		}
	}

	protected void SetCost(string costText, string resource)
	{
		PriceLabel.text = costText ?? string.Empty;
		if (PriceRoot != null)
		{
			PriceRoot.SetActive(true);
		}
		if (PriceIcon != null && !string.IsNullOrEmpty(resource))
		{
			PriceIcon.DestroyAllChildren();
			PriceIcon.LoadResourceIcon(ServiceLocator.EventManager.ReplaceEventResource(resource));
		}
	}

	protected void SetAmount(GameObject root, GameObject icon, UILabel label, double amount, string resource)
	{
		bool shown = amount > 0 && !string.IsNullOrEmpty(resource);
		if (root != null)
		{
			root.SetActive(shown);
		}
		if (label != null)
		{
			label.text = shown ? amount.ToString("N0") : string.Empty;
		}
		if (shown && icon != null)
		{
			icon.DestroyAllChildren();
			icon.LoadResourceIcon(ServiceLocator.EventManager.ReplaceEventResource(resource));
		}
	}

	protected void Ready()
	{
		if (IsPanicPopup)
		{
			// Shown straight away; UIManager may not exist when the game panics.
			gameObject.SetActive(true);
			return;
		}
		ServiceLocator.UIManager.OnPopupReady(this);
	}
}
