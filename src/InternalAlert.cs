/*
 * Drives three modal popups (a general alert, a purchase prompt and a quit confirmation) on one
 * scene object reached through a lazily cached static instance. Each static method forwards to an
 * instance method that fills that box's text, then activates the box together with one blur
 * backdrop shared by all three. Every close hides its box and the shared blur and plays the close
 * UI sound, so closing any one popup removes the backdrop even if another box is still active.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InternalAlert : MonoBehaviour
{
	private static InternalAlert _Instance;

	public RectTransform alertBox;

	public Button alertCloseButton;

	public TextMeshProUGUI alertTitle;

	public TextMeshProUGUI alertDescription;

	public RectTransform alertBlur;

	public RectTransform purchaseAlertBox;

	public Button trialButton;

	public TextMeshProUGUI purchaseAlertTitle;

	public TextMeshProUGUI trialButtonText;

	public TextMeshProUGUI purchaseTrialRemaining;

	public TextMeshProUGUI purchaseButtonText;

	public TextMeshProUGUI restoreButtonText;

	public RectTransform quitAlertBox;

	public TextMeshProUGUI quitAlertTitle;

	public TextMeshProUGUI quitYesButtonText;

	public TextMeshProUGUI quitNoButtonText;

	/// <summary>
	/// Found with FindObjectOfType on first use and cached; with no InternalAlert in the scene it
	/// stays null and every static call throws.
	/// </summary>
	public static InternalAlert Instance
	{
		get
		{
			if (InternalAlert._Instance == null)
			{
				InternalAlert._Instance = FindObjectOfType<InternalAlert>();
			}
			return InternalAlert._Instance;
		}
	}

	/// <summary>
	/// Starts with all popups and the backdrop hidden, whatever their state in the saved scene.
	/// </summary>
	private void Awake()
	{
		this.alertBox.gameObject.SetActive(false);
		this.alertBlur.gameObject.SetActive(false);
		this.purchaseAlertBox.gameObject.SetActive(false);
		this.quitAlertBox.gameObject.SetActive(false);
	}

	public static void ShowAlert(string title, string description)
	{
		InternalAlert.Instance._ShowAlert(title, description);
	}

	private void _ShowAlert(string title, string description)
	{
		this.alertTitle.text = title;
		this.alertDescription.text = description;
		this.alertBox.gameObject.SetActive(true);
		this.alertBlur.gameObject.SetActive(true);
	}

	public static void CloseAlert()
	{
		InternalAlert.Instance._CloseAlert();
	}

	public void _CloseAlert()
	{
		this.alertBox.gameObject.SetActive(false);
		this.alertBlur.gameObject.SetActive(false);
		UIFeedback.SFX(false);
	}

	public static void ShowPurchaseAlert(string title)
	{
		InternalAlert.Instance._ShowPurchaseAlert(title);
	}

	private void _ShowPurchaseAlert(string title)
	{
		// The "ShowPurchase" preference defaults to 10 when unset; the trial button is usable only
		// while it is above zero, and the same count is shown after the label, e.g. "label : 10".
		this.trialButton.interactable = (PlayerPrefs.GetInt("ShowPurchase", 10) > 0);
		this.purchaseAlertTitle.text = title;
		this.purchaseTrialRemaining.text = LocMaster.GetText("STR_PURCHASE_02") + " : " + PlayerPrefs.GetInt("ShowPurchase", 10);
		this.trialButtonText.text = LocMaster.GetText("STR_PURCHASE_03");
		this.purchaseButtonText.text = LocMaster.GetText("STR_PURCHASE_04");
		this.restoreButtonText.text = LocMaster.GetText("STR_PURCHASE_05");
		this.purchaseAlertBox.gameObject.SetActive(true);
		this.alertBlur.gameObject.SetActive(true);
	}

	public static void ClosePurchaseAlert()
	{
		InternalAlert.Instance._ClosePurchaseAlert();
	}

	public void _ClosePurchaseAlert()
	{
		this.purchaseAlertBox.gameObject.SetActive(false);
		this.alertBlur.gameObject.SetActive(false);
		UIFeedback.SFX(false);
	}

	/// <summary>
	/// Reads activeSelf, the box's own flag, so it stays true even if a parent object is hidden.
	/// </summary>
	public static bool ShowingQuitAlert
	{
		get
		{
			return InternalAlert.Instance.quitAlertBox.gameObject.activeSelf;
		}
	}

	public static void ShowQuitAlert(string title)
	{
		InternalAlert.Instance._ShowQuitAlert(title);
	}

	/// <summary>
	/// Unlike the other two popups, the title passed here is a localization key, not display text.
	/// </summary>
	private void _ShowQuitAlert(string title)
	{
		this.quitAlertTitle.text = LocMaster.GetText(title);
		this.quitYesButtonText.text = LocMaster.GetText("CONFIRM_YES");
		this.quitNoButtonText.text = LocMaster.GetText("CONFIRM_NO");
		this.quitAlertBox.gameObject.SetActive(true);
		this.alertBlur.gameObject.SetActive(true);
	}

	public static void CloseQuitAlert()
	{
		InternalAlert.Instance._CloseQuitAlert();
	}

	public void _CloseQuitAlert()
	{
		this.quitAlertBox.gameObject.SetActive(false);
		this.alertBlur.gameObject.SetActive(false);
		UIFeedback.SFX(false);
	}

	public void QuitYes()
	{
		Application.Quit();
	}
}
