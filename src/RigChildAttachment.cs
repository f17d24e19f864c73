using System.Collections.Generic;

/// <summary>
/// A prefab (Asset) that a character rig carries on one of its bones (Bone).
/// </summary>
[System.Serializable]
public class RigChildAttachment
{
	public string Asset;
	public string Bone;

	public static RigChildAttachment Load(Dictionary<string, object> data)
	{
		RigChildAttachment attachment = new RigChildAttachment();
		attachment.Asset = data.SafeGetString("Asset", null);
		attachment.Bone = data.SafeGetString("Bone", null);
		return attachment;
	}
}
