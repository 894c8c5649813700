/*
 * Draws per-tank canvas overlays for a match: health bars, weak-spot and critical-hit markers,
 * support icons, turn-order numbers, an edge arrow for an off-screen active tank, a move counter
 * and a combo counter. Awake stores the instance in a static field and caches the canvas
 * transform, so the static CanvasSize and GetScreenPos work only after Awake has run. Most widgets
 * are cloned lazily from inspector prefabs, parented beside the prefab and stored on the Tank
 * itself, so the Show methods both create and reposition them on each call. Combo state is kept in
 * two fields: the live counter image and a countdown that Update runs down to fade it.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;
using TMPro;
using EaseType = JaldaFen.DDTween.EaseType;

public class TankUI : MonoBehaviour {
    /// <summary>
    /// Seconds without a new combo hit before Update fades the combo counter; each NewComboCounter
    /// call resets the countdown to this value.
    /// </summary>
    const float COMBO_TIME = 1.5f;
    /// <summary>
    /// Cap on the value passed to the combo sounds, which grows by 0.25 per hit and so reaches the
    /// cap at 16 hits.
    /// </summary>
    const float MAX_COMBO_SIZE_MULTIPLIER = 4f;
    const float HIT_COUNTER_TIME = 0.75f;
    /// <summary>
    /// Assigned in Awake; if more than one TankUI exists, the last to wake is the one stored.
    /// </summary>
    public static TankUI TANK_UI;
    public static Camera UI_CAM = null;
    /// <summary>
    /// Cached in Awake and read by CanvasSize and GetScreenPos, which fail if called before it is
    /// set.
    /// </summary>
    static RectTransform canvasTransform;
    public Camera UICamera;
    public Transform targetTest;
    /// <summary>
    /// When false, ShowSupportIcons hides the icon of a tank whose active flag is set.
    /// </summary>
    public bool showActiveSupportPower = false;
    /// <summary>
    /// When false, support icons appear only for tanks owned by the side whose turn it is.
    /// </summary>
    public bool showEnemySupportPower = false;
    public bool alwaysShowSupportPower = false;
    /// <summary>
    /// Markers on the current side's own tanks appear only when this is true, and then only if
    /// alwaysShowWeakPoints or TankArrow.showing is true.
    /// </summary>
    public bool showPlayerWeakPoints = false;
    public bool alwaysShowWeakPoints = false;
    public Text turnOrderText;
    public Image healthBarPrefab;
    public SupportIconUI supportIconPrefab;
    public Image weakSpotPrefab;
    public Image critialHitPrefab;
    public Image blueComboCounterPrefab;
    public Image redComboCounterPrefab;
    public Image blueHitCounterPrefab;
    public Image redHitCounterPrefab;
    public SFXGroup comboSFX;
    public SFXGroup comboIntervalSFX;
    public Image activeTankIndicatorArrow;
    public Image activeTankIndicatorIcon;
    public TextMeshProUGUI missionMoveCounter;
    /// <summary>
    /// Counter being built by NewComboCounter, null between combos; FadeComboCounter schedules its
    /// destruction and clears it.
    /// </summary>
    Image _previousComboCounter;
    /// <summary>
    /// Seconds left before the combo counter fades; zero or less means no countdown is running.
    /// </summary>
    float _comboTimer;
    Text[] _turnOrderParts;

    void Update() {
        // The timer crosses zero once per combo, so FadeComboCounter runs once; the guard then
        // keeps Update idle until NewComboCounter resets it.
        if (_comboTimer > 0f) {
            _comboTimer -= Time.deltaTime;

            if (_comboTimer <= 0f) {
                FadeComboCounter();
            }
        }
    }

    void Awake() {
        TANK_UI = this;
        canvasTransform = TANK_UI.GetComponent<RectTransform>();
        UI_CAM = UICamera;

        // Six slots: ShowTurnOrders writes player tanks at index i and enemy tanks at i + 3, so
        // each side may have at most three tanks.
        _turnOrderParts = new Text[6];

        for (int i = 0; i < _turnOrderParts.Length; ++i) {
            _turnOrderParts[i] = Instantiate(turnOrderText);
            // Parented with worldPositionStays false so the clone keeps the template's local
            // layout values; clones start hidden.
            _turnOrderParts[i].transform.SetParent(turnOrderText.transform.parent, false);
            _turnOrderParts[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Size in canvas units, which differs from Screen size when the canvas is scaled.
    /// </summary>
    public static Vector2 CanvasSize() {
        return new Vector2(canvasTransform.rect.width, canvasTransform.rect.height);
    }

    /// <summary>
    /// Projects through the world camera to pixels, then scales each axis by canvas size over
    /// screen size: pixel (960, 540) on a 1920x1080 screen with a 1280x720 canvas maps to (640,
    /// 360). The result matches anchoredPosition for elements anchored at the canvas's bottom-left.
    /// </summary>
    public static Vector2 GetScreenPos(Vector3 position) {
        var actualScreenPos = (Vector2)(Game.Instance.WorldCamera.WorldToScreenPoint(position));
        actualScreenPos = new Vector2(actualScreenPos.x * (canvasTransform.rect.width / Screen.width), actualScreenPos.y * (canvasTransform.rect.height / Screen.height));

        return actualScreenPos;
    }

    /// <summary>
    /// Arrow and icon are created on the first call and kept on the Tank; later calls only
    /// reposition them and toggle visibility.
    /// </summary>
    public void ShowActiveTankIndicator(Tank activeTank) {
        // Only the arrow is checked; the icon is created alongside it.
        if (activeTank.tankIndicatorArrow == null) {
            activeTank.tankIndicatorArrow = Instantiate(activeTankIndicatorArrow);
            activeTank.tankIndicatorArrow.rectTransform.SetParent(activeTankIndicatorArrow.rectTransform.parent, false);

            activeTank.tankIndicatorIcon = Instantiate(activeTankIndicatorIcon);
            activeTank.tankIndicatorIcon.rectTransform.SetParent(activeTankIndicatorIcon.rectTransform.parent, false);
        }

        activeTank.tankIndicatorArrow.rectTransform.anchoredPosition = GetScreenPos(activeTank.transform.position);

        // Half the arrow size is the margin, so a 40x40 arrow on a 1280x720 canvas keeps its
        // centre within x 20..1260 and y 20..700.
        var screenBounds = activeTank.tankIndicatorArrow.rectTransform.sizeDelta / 2f;
        var arrowPosition = activeTank.tankIndicatorArrow.rectTransform.anchoredPosition;
        var clampedPosition = new Vector2(Mathf.Clamp(arrowPosition.x, screenBounds.x, CanvasSize().x - screenBounds.x), Mathf.Clamp(arrowPosition.y, screenBounds.y, CanvasSize().y - screenBounds.y));

        // Same bounds as the clamp, so the indicator shows exactly when clamping moved the arrow,
        // meaning the tank is off-canvas.
        if (arrowPosition.x < screenBounds.x || arrowPosition.x > (CanvasSize().x - screenBounds.x) ||
            arrowPosition.y < screenBounds.y || arrowPosition.y > (CanvasSize().y - screenBounds.y)) {
            activeTank.tankIndicatorArrow.gameObject.SetActive(true);
            activeTank.tankIndicatorIcon.gameObject.SetActive(true);
        }
        else {
            activeTank.tankIndicatorArrow.gameObject.SetActive(false);
            activeTank.tankIndicatorIcon.gameObject.SetActive(false);
        }

        // Points from the tank's unclamped position toward the clamped edge point, back into the
        // canvas: a tank at x = -100 clamped to 20 gives (1, 0), and with a 40-wide arrow the icon
        // sits at x = 100. On-canvas tanks give a zero vector, but both widgets are hidden then.
        var direction = (clampedPosition - arrowPosition).normalized;
        activeTank.tankIndicatorArrow.rectTransform.anchoredPosition = clampedPosition;
        activeTank.tankIndicatorIcon.rectTransform.anchoredPosition = clampedPosition + direction * activeTank.tankIndicatorArrow.rectTransform.sizeDelta.x * 2f;
        direction.y = -direction.y;
        var angle = Game.VecAngle(direction);
        activeTank.tankIndicatorArrow.rectTransform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));

        // Starts the icon's scale tween only when none is active on it, so repeated calls do not
        // stack tweens.
        if (!JaldaFen.DDTween.HasActiveTweens(activeTank.tankIndicatorIcon)) {
            JaldaFen.DDTween.TweenScale(activeTank.tankIndicatorIcon.rectTransform, EaseType.EaseInOutBack, 0.25f, 2f, true, 0.5f, true, -1f, true);
        }
    }

    public void HideActiveTankIndicator(Tank activeTank) {
        // Tanks that never showed the indicator have no arrow and are skipped.
        if (activeTank.tankIndicatorArrow != null) {
            activeTank.tankIndicatorArrow.gameObject.SetActive(false);
            activeTank.tankIndicatorIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Labels each tank with its 1-based index within its own side at its current canvas position
    /// and hides labels of dead tanks; labels follow moving tanks only if this is called again.
    /// </summary>
    public void ShowTurnOrders() {
        for (int i = 0; i < Game.Instance.CurrentMatch.playerTanks.Length; ++i) {
            Tank t = Game.Instance.CurrentMatch.playerTanks[i];
            _turnOrderParts[i].text = (i + 1).ToString();
            _turnOrderParts[i].gameObject.SetActive(!t.dead);
            _turnOrderParts[i].rectTransform.anchoredPosition = GetScreenPos(t.transform.position);
        }

        for (int i = 0; i < Game.Instance.CurrentMatch.enemyTanks.Length; ++i) {
            Tank t = Game.Instance.CurrentMatch.enemyTanks[i];
            // Enemy labels use slots 3 to 5 and restart numbering at 1.
            _turnOrderParts[i + 3].text = (i + 1).ToString();
            _turnOrderParts[i + 3].gameObject.SetActive(!t.dead);
            _turnOrderParts[i + 3].rectTransform.anchoredPosition = GetScreenPos(t.transform.position);
        }
    }

    public void HideTurnOrders() {
        for (int i = 0; i < _turnOrderParts.Length; ++i) {
            _turnOrderParts[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing in firing-range debug mode. For each of the first tankCount tanks it builds a
    /// bar on first need, then positions and fills it, or hides it for dead tanks and in
    /// instant-kill matches.
    /// </summary>
    public void ShowTankHealths(Tank[] tanks, int tankCount) {
        if (!DebugPanel.FIRING_RANGE) {
            if (healthBarPrefab == null) {
                Debug.LogError("Health Bar Prefab not assigned in inspector on script: (MatchUI)");
            }
            else {
                for (int i = 0; i < tankCount; ++i) {
                    Tank tank = tanks[i];

                    //hide healthbar if tank is dead or in instant kill mode
                    if (tank.dead || Game.Instance.CurrentMatch.InstantKill) {
                        if (tank.healthBar != null && tank.healthBar.gameObject.activeSelf) {
                            tank.healthBar.gameObject.SetActive(false);
                        }
                    }
                    else {
                        if (tank.healthBar == null) {
                            //create new healthbar

                            tank.healthBar = Instantiate(healthBarPrefab.gameObject).GetComponent<Image>();
                            tank.healthBar.transform.SetParent(healthBarPrefab.transform.parent, false);
                            // FillBar and TankName children are found by name, so the prefab must
                            // contain both.
                            tank.healthBar.transform.Find("FillBar").GetComponent<Image>().color = tank.colour;
                            // Enlarges bars on dense screens with 326 dpi as the baseline: 489 dpi
                            // scales the size by 1.5, while lower dpi, or 0 when Unity cannot
                            // tell, leaves it unchanged.
                            tank.healthBar.rectTransform.sizeDelta *= Mathf.Max(1f, Screen.dpi / 326f);
                            tank.healthBarName = tank.healthBar.transform.Find("TankName").GetComponent<Text>();
                        }

                        // Anchored 1.5 tank radii above the tank, then 20 canvas
                        // units higher.
                        tank.healthBar.rectTransform.anchoredPosition = GetScreenPos(tank.transform.position + new Vector3(0f, (float)tank.radius * 1.5f, 0f)) + new Vector2(0f, 20);
                        // Names show only when enabled in options, and in mission mode never for
                        // tanks the player does not own.
                        tank.healthBarName.text = OptionsPanel.EnableNames ? (Game.MISSION_MODE && !tank.playerOwned) ? string.Empty : tank.tankName : string.Empty;

                        // Current over maximum health, e.g. 30 of 120 gives 0.25; a maximum of 0
                        // would give infinity or NaN.
                        tank.healthBar.transform.Find("FillBar").GetComponent<Image>().fillAmount = (float)tank.currentHealth / (float)tank.health;
                        tank.healthBar.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bars are only deactivated, so ShowTankHealths reuses them.
    /// </summary>
    public void HideTankHealths(Tank[] tanks, int tankCount) {
        for (int i = 0; i < tankCount; ++i) {
            Tank tank = tanks[i];
            if (tank.healthBar != null) {
                tank.healthBar.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each slot first hides both markers. Tanks of the side whose turn it is get a white weak-spot
    /// marker under the player weak-point settings; other tanks get a red critical marker or a
    /// yellow weak-spot marker. Dead tanks and mission mode hide everything.
    /// </summary>
    public void ShowTankWeakSpots(Tank[] tanks, int tankCount) {
        for (int i = 0; i < tankCount; ++i) {
            Tank tank = tanks[i];

            if (tank.weakSpots != null) {
                for (int j = 0; j < tank.weakSpotIndicators.Length; ++j) {

                    if (tank.dead || Game.MISSION_MODE) {
                        if (tank.weakSpotIndicators[j] != null) {
                            tank.weakSpotIndicators[j].gameObject.SetActive(false);
                            tank.critialHitIndicators[j].gameObject.SetActive(false);
                        }
                    }
                    else {
                        tank.weakSpotIndicators[j].gameObject.SetActive(false);
                        tank.critialHitIndicators[j].gameObject.SetActive(false);

                        if (tank.playerOwned == Game.Instance.CurrentMatch.playerTurn) {
                            if (showPlayerWeakPoints) {
                                if (alwaysShowWeakPoints || TankArrow.showing) {
                                    tank.weakSpotIndicators[j].gameObject.SetActive(true);
                                    tank.weakSpotIndicators[j].color = Color.white;
                                    // The marker's world scale is handed to its material as
                                    // _ScaleX and _ScaleY.
                                    tank.weakSpotIndicators[j].material.SetFloat("_ScaleX", tank.weakSpotIndicators[j].transform.lossyScale.x);
                                    tank.weakSpotIndicators[j].material.SetFloat("_ScaleY", tank.weakSpotIndicators[j].transform.lossyScale.y);
                                }
                            }
                        }
                        else {
                            // Critical when the match is instant-kill, or when the active tank's
                            // current damage times this tank's weak-spot modifier, truncated to
                            // int, reaches its health: 40 x 1.5 = 60 is critical against 60 health
                            // or less. With no active tank only instant kill counts.
                            bool critical = Game.Instance.CurrentMatch.InstantKill || (Game.Instance.CurrentMatch.ActiveTank == null ? false : (int)(Game.Instance.CurrentMatch.ActiveTank.currentDamage * tank.weakSpotDamageModifier) >= tank.currentHealth);

                            if (critical) {
                                tank.critialHitIndicators[j].gameObject.SetActive(true);
                                tank.critialHitIndicators[j].color = Color.red;
                                tank.critialHitIndicators[j].material.SetFloat("_ScaleX", tank.critialHitIndicators[j].transform.lossyScale.x);
                                tank.critialHitIndicators[j].material.SetFloat("_ScaleY", tank.critialHitIndicators[j].transform.lossyScale.y);
                            }
                            else {
                                tank.weakSpotIndicators[j].gameObject.SetActive(true);
                                tank.weakSpotIndicators[j].color = Color.yellow;
                                tank.weakSpotIndicators[j].material.SetFloat("_ScaleX", tank.weakSpotIndicators[j].transform.lossyScale.x);
                                tank.weakSpotIndicators[j].material.SetFloat("_ScaleY", tank.weakSpotIndicators[j].transform.lossyScale.y);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skips tanks with a null or empty indicator array; critialHitIndicators is indexed in step
    /// and must be at least as long.
    /// </summary>
    public void HideTankWeakSpots(Tank[] tanks, int tankCount) {
        for (int i = 0; i < tankCount; ++i) {
            Tank tank = tanks[i];

            if (tank.weakSpotIndicators != null && tank.weakSpotIndicators.Length > 0) {
                for (int j = 0; j < tank.weakSpotIndicators.Length; ++j) {
                    tank.weakSpotIndicators[j].gameObject.SetActive(false);
                    tank.critialHitIndicators[j].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Outside firing-range mode, disables all circles, then animates the selected one: it starts
    /// at ten times scale and transparent, and after a 0.5 s delay fades to white over 0.25 s while
    /// shrinking to 0.375 over 0.5 s, then scales to 0.46875 (0.375 x 1.25) over 0.25 s from 1.0 s.
    /// </summary>
    public void SelectTank(Tank[] tanks, int tankCount, Tank selectedTank) {
        if (!DebugPanel.FIRING_RANGE) {
            for (int i = 0; i < tankCount; ++i) {
                tanks[i].selectionCircle.enabled = false;
            }

            if (selectedTank != null) {
                // Clears tweens from an earlier selection so they cannot compete with the new
                // sequence.
                DDTween.DestroyTweens(selectedTank.selectionCircle.transform);
                var initDelay = 0.5f;
                var size = Vector3.one * 0.375f;

                selectedTank.selectionCircle.transform.localScale = Vector3.one * 10f;
                selectedTank.selectionCircle.color = new Color(1f, 1f, 1f, 0f);

                DDTween.TweenColor(selectedTank.selectionCircle, EaseType.EaseOut, 0.25f, Color.white, true, initDelay);
                DDTween.TweenScale(selectedTank.selectionCircle.transform, EaseType.EaseInTightBack, 0.5f, size, true, initDelay);
                DDTween.TweenScale(selectedTank.selectionCircle.transform, EaseType.EaseInTightBack, 0.25f, size * 1.25f, true, 0.5f + initDelay, true);

                selectedTank.selectionCircle.enabled = true;
            }
        }
    }

    /// <summary>
    /// Fades to transparent over 0.1 s without disabling; SelectTank disables circles later.
    /// </summary>
    public void FadeSelection(Tank selectedTank) {
        DDTween.TweenColor(selectedTank.selectionCircle, EaseType.EaseOut, 0.1f, new Color(1f, 1f, 1f, 0f));
    }

    /// <summary>
    /// Outside mission mode, shows the count and pops it in from zero scale. HideMissionMoveCounter
    /// fades the text to transparent, and only a count of 1 fades it back in; later counts just
    /// replay a shorter pop.
    /// </summary>
    public void ShowMissionMoveCounter(int moveCount) {
        if (!Game.MISSION_MODE) {
            missionMoveCounter.text = moveCount.ToString();

            if (moveCount == 1) {
                missionMoveCounter.color = new Color(0f, 0f, 0f, 0f);
                missionMoveCounter.rectTransform.localScale = Vector2.zero;

                DDTween.TweenColor(missionMoveCounter, EaseType.EaseOut, 0.5f, new Color(1f, 1f, 1f, 1f));
                DDTween.TweenScale(missionMoveCounter.rectTransform, EaseType.EaseInBack, 0.5f, 1f);
            }
            else {
                missionMoveCounter.rectTransform.localScale = Vector2.zero;
                DDTween.TweenScale(missionMoveCounter.rectTransform, EaseType.EaseInBack, 0.25f, 1f);
            }
        }
    }

    public void HideMissionMoveCounter() {
        if (!Game.MISSION_MODE) {
            DDTween.TweenColor(missionMoveCounter, EaseType.EaseOut, 0.5f, new Color(1f, 1f, 1f, 0f));
        }
    }

    /// <summary>
    /// While a tank has no icon image or its SupportIconUI holds a different power, this only
    /// creates the UI (when the tank has a power) and assigns the power, showing nothing on that
    /// call. Otherwise it shows and places the icon images if every visibility rule passes, or
    /// disables them.
    /// </summary>
    public void ShowSupportIcons(Tank[] tanks, int tankCount) {
        for (int i = 0; i < tankCount; ++i) {
            Tank tank = tanks[i];
            if (tank.supportIcon == null || tank.supportPower != tank.supportIconUI.supportPower) {
                if (tank.supportPower.supportType != SupportPower.SupportType.None) {
                    if (tank.supportIconUI == null) {
                        tank.supportIconUI = Instantiate(supportIconPrefab.gameObject).GetComponent<SupportIconUI>();
                        tank.supportIconUI.transform.SetParent(supportIconPrefab.transform.parent, false);
                        tank.supportIconUI.gameObject.SetActive(true);
                    }

                    tank.supportIconUI.supportPower = tank.supportPower;
                }
            }
            else {
                // Visible when item-drop debug is off or supportPower.hits is at least Fixed.One,
                // the tank is active in the hierarchy and alive, it is not the active tank unless
                // showActiveSupportPower, and its side has the turn unless showEnemySupportPower.
                if ((!DebugPanel.ITEM_DROPS || tank.supportPower.hits >= JaldaFen.Fixed.One) && tank.gameObject.activeSelf && !tank.dead && (!tank.active || showActiveSupportPower) && (Game.Instance.CurrentMatch.playerTurn == tank.playerOwned || showEnemySupportPower)) {
                    tank.supportIcon.enabled = true;
                    tank.supportFill.enabled = true;
                    tank.supportBack.enabled = true;

                    // Same anchor as the health bar: 1.5 radii above the tank plus 20 canvas
                    // units.
                    tank.supportBack.rectTransform.anchoredPosition = GetScreenPos(tank.transform.position + new Vector3(0f, (float)tank.radius * 1.5f, 0f)) + new Vector2(0f, 20);

                    Vector2 resultPos = tank.supportBack.rectTransform.anchoredPosition;

                    // Raised by two health-bar heights when a bar exists, so a 16-unit bar lifts
                    // the icon 32 units.
                    if (tank.healthBar != null) {
                        resultPos.y += tank.healthBar.rectTransform.sizeDelta.y * 2f;
                    }

                    tank.supportBack.rectTransform.anchoredPosition = resultPos;
                }
                else {
                    tank.supportIcon.enabled = false;
                    tank.supportFill.enabled = false;
                    tank.supportBack.enabled = false;
                }
            }
        }
    }

    public void HideSupportIcons(Tank[] tanks, int tankCount) {
        for (int i = 0; i < tankCount; ++i) {
            Tank tank = tanks[i];
            // Both the UI object and the icon image must exist, so tanks still in the setup step
            // of ShowSupportIcons are skipped.
            if (tank.supportIconUI != null && tank.supportIcon != null) {
                tank.supportIcon.enabled = false;
                tank.supportFill.enabled = false;
                tank.supportBack.enabled = false;
            }
        }
    }

    /// <summary>
    /// A count of 1 or less starts a new combo: any live counter is faded and the tank's
    /// comboCounters list cleared. A counter is created when none is live, blue for player-owned
    /// tanks and red otherwise, with the colours swapped under invertAllTheThings. Every call
    /// restarts the fade countdown.
    /// </summary>
    public void NewComboCounter(Tank tank, Vector2 collisionPoint, int count) {
        _comboTimer = COMBO_TIME;

        if (count <= 1) {
            if (_previousComboCounter != null) {
                FadeComboCounter();
            }

            tank.comboCounters.Clear();
            _previousComboCounter = null;
        }

        if (_previousComboCounter == null) {
            bool playerComboColor = Game.Instance.CurrentMatch.invertAllTheThings ? !tank.playerOwned : tank.playerOwned;
            var newComboCounter = Instantiate((playerComboColor) ? blueComboCounterPrefab.gameObject : redComboCounterPrefab.gameObject).GetComponent<Image>();
            newComboCounter.rectTransform.SetParent((playerComboColor) ? blueComboCounterPrefab.rectTransform.parent : redComboCounterPrefab.rectTransform.parent, false);

            newComboCounter.gameObject.SetActive(true);

            _previousComboCounter = newComboCounter;
        }

        // Looked up by name on every call, so the prefabs must keep the ComboText and ComboSubText
        // names.
        var comboText = _previousComboCounter.transform.Find("ComboText").GetComponent<TextMeshProUGUI>();
        var comboSubText = comboText.transform.Find("ComboSubText").GetComponent<TextMeshProUGUI>();

        comboText.text = count.ToString();
        comboSubText.text = LocMaster.GetText("STR_GAME_08");

        // Grows the font size to 120 over 0.125 s, then returns it to 100 after a 0.125 s delay.
        DDTween.TweenSize(comboText, EaseType.EaseIn, 0.125f, 120f);
        DDTween.TweenSize(comboText, EaseType.EaseOut, 0.125f, 100f, true, 0.125f);

        // 0.25 per hit, capped at 4: count 6 gives 1.5, count 20 gives 4.
        var sizeMod = Mathf.Min(MAX_COMBO_SIZE_MULTIPLIER, count * 0.25f);
        // Every tenth hit flashes both texts 25% brighter and back and plays the interval sound
        // instead of the normal one.
        if (count % 10 == 0) {
            var originalColor = comboText.color;
            var highlightColor = comboText.color * 1.25f;
            // Alpha is forced to 1 so both texts are fully opaque whatever the prefab's alpha, and
            // the flash returns to this opaque colour.
            originalColor.a = 1f;
            comboText.color = originalColor;
            comboSubText.color = originalColor;

            DDTween.TweenColor(comboText, EaseType.EaseOut, 0.125f, highlightColor);
            DDTween.TweenColor(comboSubText, EaseType.EaseOut, 0.125f, highlightColor);
            DDTween.TweenColor(comboText, EaseType.EaseOut, 0.125f, originalColor, true, 0.125f);
            DDTween.TweenColor(comboSubText, EaseType.EaseOut, 0.125f, originalColor, true, 0.125f);

            if (OptionsPanel.EnableSFX) {
                DDAudio.PlayEffect(comboIntervalSFX, Game.AdjustAudioPosition(collisionPoint), 1f, sizeMod);
            }
        }
        else {
            var color = comboText.color;
            color.a = 1f;
            comboText.color = color;
            comboSubText.color = color;

            if (OptionsPanel.EnableSFX) {
                DDAudio.PlayEffect(comboSFX, Game.AdjustAudioPosition(collisionPoint), 1f, sizeMod);
            }
        }
    }

    /// <summary>
    /// Fades both texts to transparent over 0.25 s, destroys the object after 0.5 s so the fade can
    /// finish, and clears the reference so the next hit creates a new counter. Does nothing when no
    /// counter is live.
    /// </summary>
    public void FadeComboCounter() {
        if (_previousComboCounter != null) {
            var comboText = _previousComboCounter.transform.Find("ComboText").GetComponent<TextMeshProUGUI>();
            var comboSubText = comboText.transform.Find("ComboSubText").GetComponent<TextMeshProUGUI>();
            var color = comboText.color;
            color.a = 0f;
            DDTween.TweenColor(comboText, EaseType.EaseOut, 0.25f, color);
            DDTween.TweenColor(comboSubText, EaseType.EaseOut, 0.25f, color);

            Destroy(_previousComboCounter.gameObject, 0.5f);
            _previousComboCounter = null;
        }
    }

    public void NewHitCounter(Tank tank, Vector3 collisionPoint, int damage, bool critical, bool trickshot) {
    }
}
