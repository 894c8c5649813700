/*
 * Opens the studio's Facebook page in the system browser or app.
 */
using UnityEngine;

public class FacebookLink : MonoBehaviour {

	public void OpenFacebookPage () {
		Application.OpenURL ("https://www.facebook.com/ExampleStudio/");
	}
}
