/*
 * Keeps a reference to a tutorial text element and offers methods to show and hide it.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;
using TMPro;

public class TutorialUI : MonoBehaviour {
    public TextMeshProUGUI tutorialWorldText;

    public void ShowTutorialText(string text) {
    }

    public void HideTutorialText() {

    }
}
