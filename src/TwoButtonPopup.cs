/// <summary>
/// Popup with a header and two buttons, each bound at Setup to a target object and a method name
/// through an NGUI EventDelegate.
/// </summary>
public class TwoButtonPopup : PopupBehavior
{
	public UILabel Header;

	public UILabel Button1Text;

	public UILabel Button2Text;

	protected EventDelegate eDel1;

	protected EventDelegate eDel2;

	public void Setup(string headerText, string button1Text, UnityEngine.MonoBehaviour target1, string callback1, string button2Text, UnityEngine.MonoBehaviour target2, string callback2)
	{
		this.Header.text = headerText;
		this.Button1Text.text = button1Text;
		this.Button2Text.text = button2Text;
		this.eDel1 = new EventDelegate();
		this.eDel1.target = target1;
		this.eDel1.methodName = callback1;
		this.eDel2 = new EventDelegate();
		this.eDel2.target = target2;
		this.eDel2.methodName = callback2;
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnButton1()
	{
		this.RefocusOnBuilding = false;
		// The popup closes before the chosen method is executed.
		this.Close();
		this.eDel1.Execute();
	}

	public void OnButton2()
	{
		this.RefocusOnBuilding = false;
		this.Close();
		this.eDel2.Execute();
	}

	/// <summary>
	/// Overridden with an empty body, so an escape intent does nothing for this popup.
	/// </summary>
	public override void HandleEscapeIntent()
	{
	}
}
