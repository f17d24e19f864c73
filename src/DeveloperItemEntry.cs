using UnityEngine;

/// <summary>
/// One row of a developer options list: a name and a description; clicking it calls the method
/// of that name on the owning popup (with the row's parameter, when it has one).
/// </summary>
public class DeveloperItemEntry : MonoBehaviour
{
	public UILabel NameLabel;

	public UILabel DescriptionLabel;

	public GameObject Owner;

	public string MethodName;

	public string Parameter;

	public void Init(GameObject owner, string methodName, string displayName, string description)
	{
		Owner = owner;
		MethodName = methodName;
		NameLabel.text = displayName;
		DescriptionLabel.text = description;
	}

	public void OnClick()
	{
		if (Parameter != null)
		{
			Owner.SendMessage(MethodName, Parameter);
		}
		else
		{
			Owner.SendMessage(MethodName);
		}
	}
}
