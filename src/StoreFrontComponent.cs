/// <summary>
/// A building that opens a store: the button it shows, the popup prefab and the shop
/// configuration template behind it.
/// </summary>
public class StoreFrontComponent : BaseComponent
{
	public string ContextButtonAsset;
	public string StoreFrontMenuPrefab;
	public string StoreEntityTemplate;
}
