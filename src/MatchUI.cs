/*
 * Drives the match overlay: banners, text and score panels are animated with DDTween fades, scales
 * and slides, and sounds or music play through DDAudio only when the options allow them. Each
 * public method handles one moment of a match: start, round start, turn start, KO, round end,
 * match end and exit. They read the shared Game.Instance and its CurrentMatch for colors, icons,
 * army names and scores, so those must be set before each call. Most animations first force an
 * element off-screen, transparent or oversized and then tween it to its resting state. HideAll
 * switches panels off, and ShowKO, RoundEnd and MatchEnd switch their own panels back on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JaldaFen;

public class MatchUI : MonoBehaviour
{
	public GameObject toggle;

	public Image coPortraitImage;
	public TextMeshProUGUI readyText;
	public TextMeshProUGUI tanksText1;
	public TextMeshProUGUI tanksText2;
	public TextMeshProUGUI missionDescription;
	public TextMeshProUGUI missionSuccessDescription;

	public Image turnBanner;
	public RectTransform turnCentroid;
	public TextMeshProUGUI turnText;
	public Image turnIcon;
	public Image turnBluePortrait;
	public Image turnRedPortrait;

	public Image winnerBanner;
	public TextMeshProUGUI winnerText;
	public Image winnerBluePortrait;
	public Image winnerRedPortrait;

	public RectTransform koPanel;
	public TextMeshProUGUI koKText;
	public TextMeshProUGUI koOText;

	public RectTransform scorePanel;
	public Image blueBanner;
	public Image redBanner;
	public TextMeshProUGUI winScoreDivider;
	public Image blueScoreIcon;
	public Image redScoreIcon;
	public TextMeshProUGUI blueScoreName;
	public TextMeshProUGUI redScoreName;
	/// <summary>
	/// RoundEnd and MatchEnd index these from 0 to 4, so each array needs at least five entries.
	/// Each entry also needs a child named "Scored" with an Image, which shows a won point over the
	/// empty slot.
	/// </summary>
	public Image[] blueScores;
	public Image[] redScores;
	public Image[] blueStuds;
	public Image[] redStuds;

	// - Audio Clips
	public SFXGroup blueTurnSFX;
	public SFXGroup redTurnSFX;
	public SFXGroup scoreStarSFX;
	public SFXGroup koSFX;
	public SFXGroup roundEndSFX;
	public SFXGroup victorySFX;
	public SFXGroup defeatSFX;
	public SFXGroup tankSFX;
	public SFXGroup victoryMusic;
	public SFXGroup defeatMusic;
	public SFXGroup versusMusic;

	void Start ()
	{
		// Banner tints are read from the shared player and enemy colors when the component starts.
		blueBanner.color = Game.Instance.playerColor;
		redBanner.color = Game.Instance.enemyColor;
	}
	public void Reset()
	{
		coPortraitImage.sprite = Game.Instance.bluePlayerProfileImage;
	}

	public void MatchStarting()
	{
		// In AR mode nothing happens and readyText is left untouched.
		if (!Game.Instance.AR_MODE)
		{
			readyText.text = LocMaster.GetText("STR_GAME_03");

			//Scale up the text
			DDTween.TweenScale(readyText.rectTransform, DDTween.EaseType.EaseIn, .5f, 1.1f, true, 0, true);

			// Color is a struct, so the copy is zeroed and written back to hide the text. The same
			// copy is then raised to full alpha as the fade target, which does not change
			// readyText itself.
			Color textColor = readyText.color;
			textColor.a = 0;
			readyText.color = textColor;
			textColor.a = 1;
			DDTween.TweenColor(readyText, DDTween.EaseType.EaseIn, .5f, textColor);
		}
    }

	public void MatchStart()
    {
		// The music is ducked for the versus clip even when music is off; only the playback
		// depends on the option.
		DDAudio.DuckMusic(versusMusic.clip);
		if (OptionsPanel.EnableMusic)
		{
			DDAudio.PlayEffect(versusMusic, Vector3.zero);
		}
	}
	public void RoundStart(int missionTankCount, int missionNum = -1, bool finalMission = false)
    {
		// The mission line shows only for a positive mission number, so the default of -1 keeps it
		// hidden. Its text is cleared either way.
		missionDescription.gameObject.SetActive(missionNum > 0);
		missionDescription.text = string.Empty;

		if (missionNum > 0)
        {
			// Starts as transparent white and fades in, then a second tween fades it back out.
			missionDescription.color = new Color(1, 1, 1, 0);
			DDTween.TweenColor(missionDescription, DDTween.EaseType.EaseIn, .35f, Color.white);
			DDTween.TweenColor(missionDescription, DDTween.EaseType.EaseOut, .35f, new Color(1, 1, 1, 0), true, .5f);
		}

		// The final mission gets its own string. Otherwise "<n>" in the round string is replaced
		// by the round number, so in round 3 it becomes "3".
		readyText.text = finalMission? LocMaster.GetText("STR_GAME_05"): LocMaster.GetText("STR_GAME_04").Replace("<n>", Game.Instance.CurrentMatch.round.ToString());
		Color textColor = readyText.color;
		textColor.a = 0;
		// The text starts at double size and invisible, shrinks to normal scale while fading in,
		// and later fades back out.
		readyText.rectTransform.localScale = Vector2.one * 2;
		readyText.color = textColor;
		textColor.a = 1;
		DDTween.TweenScale(readyText.rectTransform, DDTween.EaseType.EaseIn, .35f, 1);
		DDTween.TweenColor(readyText, DDTween.EaseType.EaseIn, .35f, textColor);

		textColor.a = 0;
		DDTween.TweenColor(readyText, DDTween.EaseType.EaseOut, .35f, textColor, true, .5f);

		// tanksText2 takes tanksText1's tint with alpha zeroed, so both lines share one color
		// while tanksText2 starts hidden.
		Color tankTextColor = tanksText1.color;
		tankTextColor.a = 0;
		tanksText2.color = tankTextColor;
		tankTextColor.a = 1;

		tanksText2.text = LocMaster.GetText("STR_GAME_06");
		// Grows from half size to full with an overshooting ease and fades in. A later fade, with
		// 1.5 instead of .5 as its last argument, hides it again.
		tanksText2.rectTransform.localScale = Vector2.one * .5f;
		DDTween.TweenScale(tanksText2.rectTransform, DDTween.EaseType.EaseInBack, .5f, 1, true, .5f);
		DDTween.TweenColor(tanksText2, DDTween.EaseType.EaseOut, .45f, tankTextColor, true, .5f);

		tankTextColor.a = 0;
		DDTween.TweenColor(tanksText2, DDTween.EaseType.EaseOut, .45f, tankTextColor, true, 1.5f);

		if (OptionsPanel.EnableSFX)
		{
			DDAudio.PlayEffect(tankSFX, Vector2.zero, 1, 1, 1);
		}
	}

	public void TurnStart(bool playerTurn, string missionInfo = "")
	{
		// Player turns use playerColor and enemy turns use enemyColor.
		Color bannerColor = playerTurn ? Game.Instance.playerColor : Game.Instance.enemyColor;
		turnBanner.color = bannerColor;

		// The banner starts one full canvas width plus its own width beyond the edge: left for the
		// player, right for the enemy. It slides to the center, then back out the side it came
		// from. Example: a 1920-wide canvas and a 600-wide banner give a player start x of -2520.
		float turnStartPos = playerTurn ? -TankUI.CanvasSize().x - turnBanner.rectTransform.sizeDelta.x : TankUI.CanvasSize().x + turnBanner.rectTransform.sizeDelta.x;
		turnBanner.rectTransform.anchoredPosition = new Vector2(turnStartPos, 0);
		DDTween.TweenPosition(turnBanner.rectTransform, DDTween.EaseType.EaseIn, .25f, Vector2.zero, true, 0);
		DDTween.TweenPosition(turnBanner.rectTransform, DDTween.EaseType.EaseOut, .25f, new Vector2(turnStartPos, 0), false, 1.25f);

		if (playerTurn)
        {
			if (OptionsPanel.EnableSFX)
            {
				DDAudio.PlayEffect(blueTurnSFX, Vector3.zero);
            }
			// On the player's turn, a non-empty missionInfo is used as the localization key and
			// swaps the army icon for the mission icon. An empty string falls back to the default
			// turn text and the blue icon.
			turnText.text = LocMaster.GetText(missionInfo == string.Empty? "STR_GAME_09": missionInfo);
			turnIcon.sprite = missionInfo == string.Empty? Game.Instance.CurrentMatch.blueArmyIcon: Game.Instance.CurrentMatch.missionInfoIcon;
			// Font size falls in inverse proportion to text length, clamped to 15..55. Five
			// characters give 55 and ten give 27.5; twenty would give 13.75 and clamp to 15. Empty
			// text divides by zero to infinity and clamps to 55.
			turnText.fontSize = Mathf.Clamp(5.0f / turnText.text.Length * 55, 15, 55);

			// The text box is sized to its preferred width plus 15 of padding, and the centroid to
			// that plus the icon width. This keeps icon and text grouped whatever the text length.
			float centroidSizeX = turnIcon.rectTransform.sizeDelta.x + turnText.preferredWidth + 15;
			turnText.rectTransform.sizeDelta = new Vector2(turnText.preferredWidth + 15, turnText.rectTransform.sizeDelta.y);
			turnCentroid.sizeDelta = new Vector2(centroidSizeX, turnCentroid.sizeDelta.y);
		}
        else
        {
			if (OptionsPanel.EnableSFX)
			{
				DDAudio.PlayEffect(redTurnSFX, Vector3.zero);
			}
			// The enemy turn always uses the default turn text and the red army icon; missionInfo
			// is ignored here.
			turnText.text = LocMaster.GetText("STR_GAME_09");
			turnIcon.sprite = Game.Instance.CurrentMatch.redArmyIcon;
			turnText.fontSize = Mathf.Clamp(5.0f / turnText.text.Length * 55, 15, 55);

			float centroidSizeX = turnIcon.rectTransform.sizeDelta.x + turnText.preferredWidth + 15;
			turnText.rectTransform.sizeDelta = new Vector2(turnText.preferredWidth + 15, turnText.rectTransform.sizeDelta.y);
			turnCentroid.sizeDelta = new Vector2(centroidSizeX, turnCentroid.sizeDelta.y);
		}
	}

	public void ShowKO()
	{
		if (OptionsPanel.EnableSFX)
        {
			DDAudio.PlayEffect(koSFX, Vector3.zero);
        }
		// K and O start half a screen width to the left and right, bounce in to meet at the
		// center, then slide back out. These offsets use Screen.width, not the canvas size the
		// other banners use.
		koKText.rectTransform.anchoredPosition = new Vector2(-Screen.width / 2f, 0);
		koOText.rectTransform.anchoredPosition = new Vector2(Screen.width / 2f, 0);
		DDTween.TweenPosition(koKText.rectTransform, DDTween.EaseType.EaseInSingleBounce, .5f, Vector2.zero);
		DDTween.TweenPosition(koOText.rectTransform, DDTween.EaseType.EaseInSingleBounce, .5f, Vector2.zero);
		DDTween.TweenPosition(koKText.rectTransform, DDTween.EaseType.EaseOut, .5f, new Vector2(-Screen.width / 2f, 0), false, 1);
		DDTween.TweenPosition(koOText.rectTransform, DDTween.EaseType.EaseOut, .5f, new Vector2(Screen.width / 2f, 0), false, 1);

		koPanel.gameObject.SetActive(true);
	}

	public void RoundEnd()
	{
		winScoreDivider.text = LocMaster.GetText("STR_GAME_07");
		// Turns off the KO panel left active by ShowKO before the score panel appears.
		koPanel.gameObject.SetActive(false);
		if (OptionsPanel.EnableSFX)
		{
			DDAudio.PlayEffect(roundEndSFX, Vector3.zero);
		}
		int playerScore = Game.Instance.CurrentMatch.playerScore;
		int enemyScore = Game.Instance.CurrentMatch.enemyScore;

		blueScoreIcon.sprite = Game.Instance.CurrentMatch.blueArmyIcon;
		redScoreIcon.sprite = Game.Instance.CurrentMatch.redArmyIcon;

		blueScoreName.text = Game.Instance.CurrentMatch.blueArmyName;
		redScoreName.text = Game.Instance.CurrentMatch.redArmyName;

		//Score Indicators
		Image playerScoredStar = null;
		Image enemyScoredStar = null;

		// Five slots per side. A slot's empty image shows only when its index is below
		// FirstToAmount and not yet scored, and the "Scored" overlay shows when the score exceeds
		// the index. Example: with FirstToAmount 3 and playerScore 1, slot 0 shows scored, slots 1
		// and 2 show empty, and slots 3 and 4 show neither.
		for (int i = 0; i < 5; i++)
		{
			blueScores[i].gameObject.GetComponent<Image>().enabled = (RulesPanel.FirstToAmount > i && !(Game.Instance.CurrentMatch.playerScore > i));
			Image blueScoredImage = blueScores[i].transform.Find("Scored").GetComponent<Image>();
			blueScoredImage.enabled = Game.Instance.CurrentMatch.playerScore > i;
			blueScoredImage.sprite = Game.Instance.CurrentMatch.blueArmyIcon;

			redScores[i].gameObject.GetComponent<Image>().enabled = (RulesPanel.FirstToAmount > i && !(Game.Instance.CurrentMatch.enemyScore > i));
			Image redScoredImage = redScores[i].transform.Find("Scored").GetComponent<Image>();
			redScoredImage.enabled = Game.Instance.CurrentMatch.enemyScore > i;
			redScoredImage.sprite = Game.Instance.CurrentMatch.redArmyIcon;
		}

		// When playerWon is set, the star at playerScore - 1 (the highest filled slot) is
		// animated, so playerScore must be at least 1 here. It starts invisible at ten times its
		// size and drops into place while fading in.
		if (Game.Instance.CurrentMatch.playerWon)
		{
			playerScoredStar = blueScores[Game.Instance.CurrentMatch.playerScore - 1].transform.Find("Scored").GetComponent<Image>();
			Color tempColor = playerScoredStar.color;
			tempColor.a = 0;
			playerScoredStar.color = tempColor;
			playerScoredStar.rectTransform.localScale = Vector2.one * 10;
			tempColor.a = 1;
			DDTween.TweenColor(playerScoredStar, DDTween.EaseType.EaseIn, .2f, tempColor, true, .5f);
			DDTween.TweenScale(playerScoredStar.rectTransform, DDTween.EaseType.EaseInBack, .35f, 1, true, .5f);
		}
		// Same drop-in for the enemy side; both blocks can run in one call.
		if (Game.Instance.CurrentMatch.enemyWon)
		{
			enemyScoredStar = redScores[Game.Instance.CurrentMatch.enemyScore - 1].transform.Find("Scored").GetComponent<Image>();
			Color tempColor = enemyScoredStar.color;
			tempColor.a = 0;
			enemyScoredStar.color = tempColor;
			enemyScoredStar.rectTransform.localScale = Vector2.one * 10;
			tempColor.a = 1;
			DDTween.TweenColor(enemyScoredStar, DDTween.EaseType.EaseIn, .2f, tempColor, true, .5f);
			DDTween.TweenScale(enemyScoredStar.rectTransform, DDTween.EaseType.EaseInBack, .35f, 1, true, .5f);
		}

		if (OptionsPanel.EnableSFX)
		{
			// The star sound plays once, whichever side scored.
			DDAudio.PlayEffect(scoreStarSFX, Vector3.zero, 1, 1, .3f);
		}

		//Banner Movement
		Vector2 blueBannerOut = new Vector2(-TankUI.CanvasSize().x / 2, 0);
		blueBanner.rectTransform.anchoredPosition = blueBannerOut;
		DDTween.TweenPosition(blueBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, Vector2.zero);
		DDTween.TweenPosition(blueBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, blueBannerOut, false, 3);

		Vector2 redBannerOut = new Vector2(TankUI.CanvasSize().x / 2, 0);
		redBanner.rectTransform.anchoredPosition = redBannerOut;
		DDTween.TweenPosition(redBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, Vector2.zero);
		DDTween.TweenPosition(redBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, redBannerOut, false, 3);

		// The divider fades in and later back out, mirroring the banners.
		Color winDivCol = winScoreDivider.color;
		winDivCol.a = 0;
		winScoreDivider.color = winDivCol;
		winDivCol.a = 1;
		DDTween.TweenColor(winScoreDivider, DDTween.EaseType.EaseIn, .35f, winDivCol);
		winDivCol.a = 0;
		DDTween.TweenColor(winScoreDivider, DDTween.EaseType.EaseIn, .35f, winDivCol, false, 3);

		scorePanel.gameObject.SetActive(true);
	}

	public void MatchEnd(bool lastMission, int missionTankAmount)
    {
		winScoreDivider.text = LocMaster.GetText("STR_GAME_07");
		Game game = Game.Instance;
		Match match = game.CurrentMatch;
		// In mission mode the whole score panel is skipped.
		if (!Game.MISSION_MODE)
        {
			int playerScore = match.playerScore;
			int enemyScore = match.enemyScore;

			blueScoreIcon.sprite = match.blueArmyIcon;
			redScoreIcon.sprite = match.redArmyIcon;

			blueScoreName.text = match.blueArmyName;
			redScoreName.text = match.redArmyName;

			//Score Indicators
			Image playerScoredStar = null;
			Image enemyScoredStar = null;

			for (int i = 0; i < 5; i++)
			{
				// Unlike RoundEnd, empty slots stay on under scored stars: every slot below
				// FirstToAmount shows its base image, with the overlay on top.
				blueScores[i].gameObject.GetComponent<Image>().enabled = RulesPanel.FirstToAmount > i;
				Image blueScoredImage = blueScores[i].transform.Find("Scored").GetComponent<Image>();
				blueScoredImage.enabled = match.playerScore > i;
				blueScoredImage.sprite = match.blueArmyIcon;

				redScores[i].gameObject.GetComponent<Image>().enabled = RulesPanel.FirstToAmount > i;
				Image redScoredImage = redScores[i].transform.Find("Scored").GetComponent<Image>();
				redScoredImage.enabled = match.enemyScore > i;
				redScoredImage.sprite = match.redArmyIcon;
			}

			// Same star drop-in as RoundEnd, but with 1.75 instead of .5 as the last argument; the
			// enemy star uses a larger back ease.
			if (match.playerWon)
			{
				playerScoredStar = blueScores[match.playerScore - 1].transform.Find("Scored").GetComponent<Image>();
				Color tempColor = playerScoredStar.color;
				tempColor.a = 0;
				playerScoredStar.color = tempColor;
				playerScoredStar.rectTransform.localScale = Vector2.one * 10;
				tempColor.a = 1;
				DDTween.TweenColor(playerScoredStar, DDTween.EaseType.EaseIn, .2f, tempColor, true, 1.75f);
				DDTween.TweenScale(playerScoredStar.rectTransform, DDTween.EaseType.EaseInBack, .35f, 1, true, 1.75f);
			}
			if (match.enemyWon)
			{
				enemyScoredStar = redScores[match.enemyScore - 1].transform.Find("Scored").GetComponent<Image>();
				Color tempColor = enemyScoredStar.color;
				tempColor.a = 0;
				enemyScoredStar.color = tempColor;
				enemyScoredStar.rectTransform.localScale = Vector2.one * 10;
				tempColor.a = 1;
				DDTween.TweenColor(enemyScoredStar, DDTween.EaseType.EaseIn, .2f, tempColor, true, 1.75f);
				DDTween.TweenScale(enemyScoredStar.rectTransform, DDTween.EaseType.EaseInLargeBack, .35f, 1, true, 1.75f);
			}
			if (OptionsPanel.EnableSFX)
			{
				DDAudio.PlayEffect(scoreStarSFX, Vector3.zero, 1, 1, 2f);
			}

			//Banner Movement
			Vector2 blueBannerOut = new Vector2(-TankUI.CanvasSize().x / 2, 0);
			blueBanner.rectTransform.anchoredPosition = blueBannerOut;
			// Here the banners only slide in and stay; MatchExit slides them back out.
			DDTween.TweenPosition(blueBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, Vector2.zero, true, 1);

			Vector2 redBannerOut = new Vector2(TankUI.CanvasSize().x / 2, 0);
			redBanner.rectTransform.anchoredPosition = redBannerOut;
			DDTween.TweenPosition(redBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, Vector2.zero, true, 1);

			Color winDivCol = winScoreDivider.color;
			winDivCol.a = 0;
			winScoreDivider.color = winDivCol;
			winDivCol.a = 1;
			DDTween.TweenColor(winScoreDivider, DDTween.EaseType.EaseIn, .35f, winDivCol, true, 1);

			scorePanel.gameObject.SetActive(true);
		}
        // Winner text, winner colors and victory or defeat audio run outside mission mode or on
        // the last mission. Intermediate missions only play roundEndSFX on a win, or ducked defeat
        // music otherwise.
        if (!Game.MISSION_MODE || lastMission)
        {
			// The mission success line shows only in mission mode. It starts blank and
			// transparent, then fades to white.
			missionSuccessDescription.gameObject.SetActive(Game.MISSION_MODE);
			missionSuccessDescription.text = string.Empty;
			if (Game.MISSION_MODE)
			{
				missionSuccessDescription.color = new Color(1, 1, 1, 0);
				DDTween.TweenColor(missionSuccessDescription, DDTween.EaseType.EaseIn, .35f, Color.white, true, 2.5f);
			}

			// When myWon is set, both playerWon and enemyWon together pick STR_GAME_10; otherwise
			// STR_GAME_11 is used. Without myWon, STR_GAME_12 is used. Mission mode then blanks
			// the text.
			winnerText.text = match.myWon ? (match.playerWon && match.enemyWon ? LocMaster.GetText("STR_GAME_10") : (Game.MISSION_MODE ? LocMaster.GetText("STR_GAME_11") : LocMaster.GetText("STR_GAME_11"))) : (Game.MISSION_MODE? LocMaster.GetText("STR_GAME_12"): LocMaster.GetText("STR_GAME_12"));
			if (Game.MISSION_MODE)
            {
				winnerText.text = string.Empty;
			}

			// invertAllTheThings swaps in enemyColor for the winner text.
			Color winnerColor = match.invertAllTheThings ? game.enemyColor : game.playerColor;
			winnerColor.a = 0;
			winnerText.color = winnerColor;
			winnerColor.a = 1;
			if (OptionsPanel.EnableSFX)
			{
				// Victory or defeat sound and music follow myWon; the last argument is 0 in
				// mission mode and 2 otherwise.
				DDAudio.PlayEffect(match.myWon ? victorySFX : defeatSFX, Vector2.zero, 1, 1, Game.MISSION_MODE? 0: 2);
			}
			if (OptionsPanel.EnableMusic)
			{
				DDAudio.DuckMusic(DDAudio.PlayEffect(match.myWon ? victoryMusic : defeatMusic, Vector2.zero,  1, 1, Game.MISSION_MODE? 0: 2));
			}

			// The winner text starts at five times its size and transparent, then bounces down to
			// normal scale while fading in.
			winnerText.rectTransform.localScale = Vector2.one * 5;
			DDTween.TweenScale(winnerText.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, Vector2.one, true, 2.5f);
			DDTween.TweenColor(winnerText, DDTween.EaseType.EaseIn, .35f, winnerColor, true, 2.5f);

			// Multiplying a Color scales all four channels, so alpha is reset after darkening. For
			// example, (1, 0.5, 0, 1) becomes (0.8, 0.4, 0, 1).
			winnerColor *= .8f;
			winnerColor.a = 1;
			winnerBanner.color = winnerColor;
		}
        else if (match.myWon)
        {
			if (OptionsPanel.EnableSFX)
			{
				DDAudio.PlayEffect(roundEndSFX, Vector2.zero);
			}
		}
        else
        {
			if (OptionsPanel.EnableMusic)
			{
				DDAudio.DuckMusic(DDAudio.PlayEffect(defeatMusic, Vector2.zero));
			}
		}
	}
	public void MatchExit()
	{
		if (Game.MISSION_MODE)
        {
			// The mission success line fades out only in mission mode, matching the fade-in in
			// MatchEnd.
			DDTween.TweenColor(missionSuccessDescription, DDTween.EaseType.EaseOut, .35f, new Color(1, 1, 1, 0), true, 2.25f);
		}

		// Slides both banners back to the off-center positions RoundEnd and MatchEnd start them
		// from, then fades the divider out.
		Vector2 blueBannerOut = new Vector2(-TankUI.CanvasSize().x / 2, 0);
		Vector2 redBannerOut = new Vector2(TankUI.CanvasSize().x / 2, 0);
		DDTween.TweenPosition(blueBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, blueBannerOut, false);
		DDTween.TweenPosition(redBanner.rectTransform, DDTween.EaseType.EaseInSingleBounce, .35f, redBannerOut, false);

		Color winDivCol = winScoreDivider.color;
		winDivCol.a = 0;
		DDTween.TweenColor(winScoreDivider, DDTween.EaseType.EaseOut, .35f, winDivCol, false);

		// The scale is reset to 1 first, so the shrink to zero starts from normal size.
		winnerText.rectTransform.localScale = Vector2.one;
		DDTween.TweenScale(winnerText.rectTransform, DDTween.EaseType.EaseOut, .5f, Vector2.zero, true, 2.25f);
	}

	public void HideAll()
	{
		winnerBanner.gameObject.SetActive(false);
		turnBanner.gameObject.SetActive(false);
		readyText.gameObject.SetActive(false);
		tanksText1.gameObject.SetActive(false);
		tanksText2.gameObject.SetActive(false);
		scorePanel.gameObject.SetActive(false);
		koPanel.gameObject.SetActive(false);
		blueBanner.gameObject.SetActive(false);
		redBanner.gameObject.SetActive(false);
		winScoreDivider.gameObject.SetActive(false);
	}
}
