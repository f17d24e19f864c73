using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
/// <summary>
/// Holds one preset test identity, set in the editor and read when its button is pressed.
/// </summary>
public class EditorLoginScreenButton : MonoBehaviour
{
	#region Member Variables

	public string FirstName;
	public string LastName;
	public string FbUserId;
	public string Gender;

	#endregion

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}
}
