/// <summary>
/// Popup that only keeps the StoreFrontComponent passed to Setup; Unity does not serialize it.
/// </summary>
public class StoreFrontPopup : PopupBehavior
{
    [System.NonSerialized]
    public StoreFrontComponent Configuration;

    public virtual void Setup(StoreFrontComponent configuration)
    {
        this.Configuration = configuration;
    }
    
}
