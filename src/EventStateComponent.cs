/// <summary>
/// Marks a building that belongs to an event; its state (which event, loot rolled) is kept in
/// EventStateData.
/// </summary>
public class EventStateComponent : BaseComponent
{
}
