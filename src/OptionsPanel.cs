/*
 * Keeps player settings for music, sound effects, voice, names, rumble and language in static
 * fields backed by PlayerPrefs, and drives the settings panel's toggles and labels.
 * GetStoredValues loads them without touching any UI and applies music volume and language;
 * UpdateValues does the same loading and then pushes the values into the toggles and texts. Each
 * Change handler saves its new value to PlayerPrefs, plays UI feedback unless the panel is still
 * on its first load, and reloads through UpdateValues, so PlayerPrefs is what the panel shows.
 */
using JaldaFen;
using UnityEngine;
using UnityEngine.UI;

public class OptionsPanel : MonoBehaviour {

	public static bool EnableMusic = true;
	public static bool EnableSFX = true;
	public static bool EnableVO = true;
	public static bool EnableNames = true;
	public static bool EnableRumble = true;

	/// <summary>
	/// COUNT is not a language; it marks the end of the cycle in ChangeLanguageToggle.
	/// </summary>
	public enum Languages {
		English,
		Simplified_Chinese,
		Traditional_Chinese,
		Japanese,
		Korean,
		Spanish,
		Portugues,
		German,
		French,
		Russian,
		Italian,
		Arabic,
		COUNT
	}

	public static Languages Language;
	public Toggle MusicToggle;
	public Toggle SFXToggle;
	public Toggle VOToggle;
	public Toggle NamesToggle;
	public Toggle LanguageToggle;
	public Toggle RumbleToggle;
	public Text LanguageSub;
	public Text MusicLabel;
	public Text SFXLabel;
	public Text VOLabel;
	public Text NamesLabel;
	public Text RumbleLabel;
	public Text LanguageLabel;

	/// <summary>
	/// True only until the first UpdateValues ends; since Unity's Toggle raises onValueChanged when
	/// isOn changes, handler calls made while Awake fills the toggles stay silent.
	/// </summary>
	bool _firstLoad = true;

	void Awake() {
		UpdateValues();
	}

	static Languages GetPreferredLanguage() {
		// Any system language without a case, such as Dutch, falls back to English.
		Languages check = Languages.English;
		switch (Application.systemLanguage) {
		default:
			break;
		case SystemLanguage.English:
			check = Languages.English;
			break;
		case SystemLanguage.ChineseSimplified:
			check = Languages.Simplified_Chinese;
			break;
		case SystemLanguage.ChineseTraditional:
			check = Languages.Traditional_Chinese;
			break;
		case SystemLanguage.Japanese:
			check = Languages.Japanese;
			break;
		case SystemLanguage.Korean:
			check = Languages.Korean;
			break;
		case SystemLanguage.Spanish:
			check = Languages.Spanish;
			break;
		case SystemLanguage.Portuguese:
			check = Languages.Portugues;
			break;
		case SystemLanguage.German:
			check = Languages.German;
			break;
		case SystemLanguage.French:
			check = Languages.French;
			break;
		case SystemLanguage.Russian:
			check = Languages.Russian;
			break;
		case SystemLanguage.Italian:
			check = Languages.Italian;
			break;
		case SystemLanguage.Arabic:
			check = Languages.Arabic;
			break;
		}
		return check;
	}

	public static void GetStoredValues() {
		// A missing key defaults to 1, so every setting starts enabled; any nonzero stored value
		// reads as true.
		EnableMusic = PlayerPrefs.GetInt("EnableMusic", 1) == 0 ? false : true; 
		EnableSFX = PlayerPrefs.GetInt("EnableSFX", 1) == 0 ? false : true; 
		EnableVO = PlayerPrefs.GetInt("EnableVO", 1) == 0 ? false : true; 
		EnableNames = PlayerPrefs.GetInt("EnableNames", 1) == 0 ? false : true; 
		EnableRumble = PlayerPrefs.GetInt("EnableRumble", 1) == 0 ? false : true;
		// With no stored index, the device language picks the default. The name becomes the
		// localization key by upper-casing and replacing underscores, so Simplified_Chinese is
		// passed as "SIMPLIFIED CHINESE".
		Language = (Languages)PlayerPrefs.GetInt("LanguageINT", (int)GetPreferredLanguage());
		// Music plays at volume 0.75 when enabled and 0 when disabled.
		DDAudio.SetMusicVolume(EnableMusic ? 0.75f : 0);
		LocMaster.SetLanguage(Language.ToString().ToUpper().Replace('_',' '));
	}

	void UpdateValues() {
		EnableMusic = PlayerPrefs.GetInt("EnableMusic", 1) == 0 ? false : true; 
		EnableSFX = PlayerPrefs.GetInt("EnableSFX", 1) == 0 ? false : true; 
		EnableVO = PlayerPrefs.GetInt("EnableVO", 1) == 0 ? false : true; 
		EnableNames = PlayerPrefs.GetInt("EnableNames", 1) == 0 ? false : true; 
		EnableRumble = PlayerPrefs.GetInt("EnableRumble", 1) == 0 ? false : true; 
		Language = (Languages)PlayerPrefs.GetInt("LanguageINT", (int)GetPreferredLanguage());
		MusicToggle.isOn = EnableMusic;
		SFXToggle.isOn = EnableSFX;
		VOToggle.isOn = EnableVO;
		NamesToggle.isOn = EnableNames;
		RumbleToggle.isOn = EnableRumble;
		LanguageSub.text = LocMaster.GetText("STR_SETTINGS_07");
		DDAudio.SetMusicVolume(EnableMusic ? 0.75f : 0);
		SetLabels();
		_firstLoad = false;
	}

	public void SetLabels() {
		MusicLabel.text = LocMaster.GetText("STR_SETTINGS_01");
		SFXLabel.text = LocMaster.GetText("STR_SETTINGS_02");
		VOLabel.text = LocMaster.GetText("STR_SETTINGS_03");
		NamesLabel.text = LocMaster.GetText("STR_SETTINGS_04");
		RumbleLabel.text = LocMaster.GetText("STR_SETTINGS_05");
		LanguageLabel.text = LocMaster.GetText("STR_SETTINGS_06");
	}

	public void ChangeMusicToggle(bool value) {
		EnableMusic = value;
		DDAudio.SetMusicVolume(EnableMusic ? 0.75f : 0);
		PlayerPrefs.SetInt("EnableMusic", EnableMusic ? 1 : 0);
		if (!_firstLoad) UIFeedback.SFX(value);
		UpdateValues();
	}

	public void ChangeSFXToggle(bool value) {
		EnableSFX = value;
		PlayerPrefs.SetInt("EnableSFX", EnableSFX ? 1 : 0);
		if (!_firstLoad) UIFeedback.SFX(value);
		UpdateValues();
	}

	public void ChangeVOToggle(bool value) {
		EnableVO = value;
		PlayerPrefs.SetInt("EnableVO", EnableVO ? 1 : 0);
		if (!_firstLoad) UIFeedback.SFX(value);
		UpdateValues();
	}

	public void ChangeNamesToggle(bool value) {
		EnableNames = value;
		PlayerPrefs.SetInt("EnableNames", EnableNames ? 1 : 0);
		if (!_firstLoad) UIFeedback.SFX(value);
		UpdateValues();
	}

	public void ChangeRumbleToggle(bool value) {
		EnableRumble = value;
		PlayerPrefs.SetInt("EnableRumble", EnableRumble ? 1 : 0);
		if (!_firstLoad) UIFeedback.SFX(value);
		UpdateValues();
	}

	public void ChangeLanguageToggle(bool value) {
		// Steps to the next language and wraps after the last: Arabic is 11, so 12 equals COUNT
		// and resets to English at 0.
		int next = (int)Language + 1;
		if (next >= (int)Languages.COUNT) next = 0;
		Language = (Languages)next; 
		PlayerPrefs.SetInt("LanguageINT", (int)Language);
		LocMaster.SetLanguage(Language.ToString().ToUpper().Replace('_',' '));
		SetLabels();
		if (!_firstLoad) UIFeedback.SFX(true);
		UpdateValues();
	}
}
