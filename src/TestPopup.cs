/// <summary>
/// Minimal popup that signals ready on Setup and closes on click.
/// </summary>
public class TestPopup : PopupBehavior
{
	public void Setup()
	{
		ServiceLocator.UIManager.OnPopupReady(this);
	}

	public void OnCloseClicked()
	{
		this.Close();
	}
}
