/*
 * Shows the first three dot-separated parts of the app version. A version with fewer than three
 * parts throws.
 */
using UnityEngine;
using UnityEngine.UI;

public class VersionNumber : MonoBehaviour {

	public Text versionText;

	private void Awake () {
		string[] version = Application.version.Split('.');
		versionText.text = "Ver." + version[0] + "." + version[1] + "." + version[2];
	}
}
