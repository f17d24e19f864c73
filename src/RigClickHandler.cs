/// <summary>
/// Raised by a character rig when the entity it shows is tapped.
/// </summary>
public delegate void RigClickHandler(string entityId);
