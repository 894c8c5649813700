/*
 * Tracks round wins as one row of marker renderers per team. AddWin enables the next marker and
 * pops it in, and ResetScreen hides all markers and zeroes both counts. Show pops the screen from
 * zero to its saved scale. Hide starts at the saved scale and shrinks it to zero without
 * deactivating it.
 */
using UnityEngine;

using JaldaFen;

public class ScoreScreen_AR : AR_Screen {

	public Renderer[] blueWins;
	public Renderer[] redWins;

	private int _blueWinCount;
	private int _redWinCount;

	public override void ResetScreen () {
		_blueWinCount = 0;
		_redWinCount = 0;
		for(int i = 0; i < blueWins.Length; i++) blueWins[i].enabled = false;
		for(int i = 0; i < redWins.Length; i++) redWins[i].enabled = false;
	}

	/// <summary>
	/// Hides every marker at startup. The counts already start at zero.
	/// </summary>
	public override void Init () {
		base.Init();

		for(int i = 0; i < blueWins.Length; i++) {
			blueWins[i].enabled = false;
		}

		for(int i = 0; i < redWins.Length; i++) {
			redWins[i].enabled = false;
		}
	}

	public override void ShowScreen() {
		base.ShowScreen();
		transform.localScale = Vector3.zero;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseInBack, 0.5f, _savedScale, true);
	}

	public override void HideScreen() {
		transform.localScale = _savedScale;
		DDTween.TweenScale(transform, DDTween.EaseType.EaseOutBack, 0.5f, 0.0f, false, 3.0f);
	}

	public void AddWin (bool blueWin) {
		if(blueWin) {
			// An empty marker array throws on the first win.
			blueWins[_blueWinCount].enabled = true;
			blueWins[_blueWinCount].transform.localScale = Vector3.zero;
			DDTween.TweenScale(blueWins[_blueWinCount].transform, DDTween.EaseType.EaseInBack, 0.5f, 0.75f, true, 1.0f);

			// The counter stops at the last index, so extra wins replay the final marker. For
			// example, with 3 markers a fourth win reuses index 2.
			if(_blueWinCount + 1 < blueWins.Length) {
				_blueWinCount ++;
			}
		} else {
			redWins[_redWinCount].enabled = true;
			redWins[_redWinCount].transform.localScale = Vector3.zero;
			DDTween.TweenScale(redWins[_redWinCount].transform, DDTween.EaseType.EaseInBack, 0.5f, 0.75f, true, 1.0f);

			if(_redWinCount + 1 < redWins.Length) {
				_redWinCount ++;
			}
		}
	}

}
