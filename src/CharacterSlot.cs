using UnityEngine;

/// <summary>
/// One slot of a character rig: its fixed data, whether the game drives it (IsCustom), the
/// attachment shown in it, its colour, and its position in the rig's local space.
/// </summary>
public class CharacterSlot
{
	public CharacterSlotData Data;
	public bool IsCustom;
	public string Attachment;
	public Color Color = Color.white;
	public Vector3 Position = Vector3.zero;
}
