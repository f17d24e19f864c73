/// <summary>
/// A shop popup as its item entries see it.
/// </summary>
public interface IShopPopup
{
	void Close();

	void RedrawCurrentTab();
}
