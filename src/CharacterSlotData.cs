/// <summary>
/// The fixed data of a character rig slot.
/// </summary>
public class CharacterSlotData
{
	public string Name;
}
