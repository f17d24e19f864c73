using UnityEngine;

/// <summary>
/// Keeps an object (an effect or a child attachment) on a bone of the character rig above it in
/// the hierarchy. OnlyTrackPosition: follow the bone's position and keep the object's own
/// rotation. ShowOnHiddenBones: stay shown while the bone's slot shows no attachment.
/// </summary>
public class JuiceboxCharacterControllerChild : MonoBehaviour
{
	public string BoneID;
	public bool OnlyTrackPosition;
	public bool ShowOnHiddenBones;

	protected JuiceboxCharacterController controller;

	private void LateUpdate()
	{
		if (controller == null)
		{
			controller = FindController();
			if (controller == null)
			{
				return;
			}
		}

		if (string.IsNullOrEmpty(BoneID))
		{
			return;
		}

		Vector3 local = controller.GetWorldPosition(BoneID);
		transform.position = controller.transform.TransformPoint(local);
		if (!OnlyTrackPosition)
		{
			transform.rotation = controller.transform.rotation;
		}

		if (!ShowOnHiddenBones && controller.Skeleton != null)
		{
			int index = controller.Skeleton.FindSlotIndex(BoneID);
			bool hidden = index >= 0 && string.IsNullOrEmpty(controller.Skeleton.Slots[index].Attachment);
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
			{
				r.enabled = !hidden;
			}
		}
	}

	protected JuiceboxCharacterController FindController()
	{
		Transform t = transform.parent;
		while (t != null)
		{
			JuiceboxCharacterController found = t.GetComponent<JuiceboxCharacterController>();
			if (found != null)
			{
				return found;
			}
			t = t.parent;
		}
		return null;
	}
}
