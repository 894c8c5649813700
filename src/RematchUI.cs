/*
 * Slides a rematch panel up from half a screen below. Either choice plays button feedback, slides
 * the panel back down and sends Rematch or Cancel to the current match. _showing guards hiding, so
 * repeated hide calls don't replay the exit tween.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JaldaFen;

public class RematchUI : MonoBehaviour
{
	public RectTransform panel;

	private bool _showing = false;

	public void ShowRematchUI()
	{
		panel.gameObject.SetActive(true);
		panel.anchoredPosition = new Vector2(0, -Screen.height / 2f);
		DDTween.TweenPosition(panel, DDTween.EaseType.EaseInTightBack, .5f, Vector2.zero);

        _showing = true;
    }

	public void Rematch()
	{
		UIFeedback.SFX(true);
		HideRematchUI();

		Game.Instance.CurrentMatch.SendRematchState(Match.RematchState.Rematch);
	}

	public void QuitMatch()
	{
		UIFeedback.SFX(false);
		HideRematchUI();

		Game.Instance.CurrentMatch.SendRematchState(Match.RematchState.Cancel);
	}

	public void HideRematchUI()
    {
        if (_showing)
        {
            // Snaps the panel to center first, so the exit always starts from the shown position.
            panel.anchoredPosition = Vector2.zero;
            DDTween.TweenPosition(panel, DDTween.EaseType.EaseOutBack, .5f, new Vector2(0, -Screen.height / 2f), false);

            _showing = false;
        }
	}
}
