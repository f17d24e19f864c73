using System.Collections.Generic;

/// <summary>
/// The slot list of a character rig. The rig is a stand-in for the art, so a skeleton holds only
/// the slots given to it, each with the attachment and colour last set on it.
/// </summary>
public class CharacterSkeleton
{
	public List<CharacterSlot> Slots = new List<CharacterSlot>();

	/// <summary>
	/// The index of the slot with that name, or -1.
	/// </summary>
	public int FindSlotIndex(string slotName)
	{
		for (int i = 0; i < Slots.Count; i++)
		{
			if (Slots[i].Data.Name == slotName)
			{
				return i;
			}
		}
		return -1;
	}
}
