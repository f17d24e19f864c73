/*
 * Shows an error message by writing it to the ErrorText object's tk2dTextMesh and committing it.
 */
using UnityEngine;

public class ErrorBar : MonoBehaviour {

    public GameObject ErrorText;
    public GameObject Background;

	public void UpdateErrorMessage( string NewMessage ) {
        ErrorText.GetComponent<tk2dTextMesh>().text = NewMessage;
        ErrorText.GetComponent<tk2dTextMesh>().Commit();
	}
}
