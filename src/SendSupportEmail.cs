/*
 * Opens a mailto link to the support address. The subject carries the device model and app
 * version, and the body is empty.
 */
using UnityEngine;
using System;

public class SendSupportEmail : MonoBehaviour {

	public void SendEmail () {
		string email = "feedback@studio.example";
		string subject = MyEscapeURL("SmashTanks! (" + SystemInfo.deviceModel + " - ver " + Application.version + ")");
		string body = MyEscapeURL("");
		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}

	private string MyEscapeURL (string url) {
		// EscapeURL turns spaces into '+', which mailto links do not read as spaces, so they
		// become %20.
		return WWW.EscapeURL(url).Replace("+","%20");
	}
}
