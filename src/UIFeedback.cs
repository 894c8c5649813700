/*
 * Static entry point for UI sound feedback. SFX chooses the positive or negative sound group and
 * plays it through the lazily found scene instance. Sound plays only while the options SFX setting
 * is on.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using JaldaFen;

public class UIFeedback : MonoBehaviour {

	public SFXGroup PositiveFeedbackSFX;
	public SFXGroup NegativeFeedbackSFX;

	private static UIFeedback _Instance = null;
	/// <summary>
	/// This is null if no UIFeedback exists in the scene, and then SFX throws.
	/// </summary>
	private static UIFeedback Instance { 
		get	{
			if(_Instance == null) {
				_Instance = FindObjectOfType<UIFeedback>();
			}
			return _Instance;
		}
	}

	public static void SFX(bool positive = true) {
		if(positive) {
			Instance._PositiveFeedback();
		} else {
			Instance._NegativeFeedback();
		}
	}

	private void _PositiveFeedback() {
		if(OptionsPanel.EnableSFX) {
			DDAudio.PlayEffect(PositiveFeedbackSFX, Vector3.zero, 1.0f, 1.0f, 0.0f, false);
		}
	}

	private void _NegativeFeedback() {
		if(OptionsPanel.EnableSFX) {
			DDAudio.PlayEffect(NegativeFeedbackSFX, Vector3.zero, 1.0f, 1.0f, 0.0f, false);
		}
	}
}
