/*
 * Runs a player's pick of three tanks from a grid of twelve cells, each showing a randomly dealt
 * support power. Reset must run first because it allocates the pick, button and blocked-flag
 * arrays that the other methods index. Cell clicks go to SelectTank, which fills pick slots in
 * order; DeselectTank removes a pick and compacts the later ones down, keeping the match's tank
 * previews and their powers in step. ShowSelector slides the panel in and applies blocked cells,
 * and CompleteTankSelection confirms three picks and hands their powers to the match.
 */
using UnityEngine;
using UnityEngine.UI;
using JaldaFen;


public partial class TankSelectUI : UIScreen 
{
	/// <summary>
	/// Number of cells built each round, and the length of the power and blocked-flag arrays.
	/// </summary>
	public const int MAX_AVAILABLE_TANKS	= 12;

	public bool				blockUsedTanks		= false;
	public bool 			blockDeadTanks		= false;
	public Button			UpsellButton;
	public GameObject 		tankButtonPrefab;
	public Material			SpriteDesaturateMaterial;
	public RectTransform	panel;
	public GridLayoutGroup	tankGrid;
	public Button			readyButton;
	public Text				readyButtonText;

	public Sprite[]			graveSprites;
	
	public TankPreview	tankPreview1;
	public TankPreview	tankPreview2;
	public TankPreview	tankPreview3;

	public SupportPower		emptySupportPower;
	public SupportPower[]	supportPowers;

	public SFXGroup	selectTankSFX;
	public SFXGroup	deselectTankSFX;
	public SFXGroup	readySelectionSFX;
	public SFXGroup	errorSelectionSFX;

	public SFXGroup	readySelectionVO;

	/// <summary>
	/// Picks in slots 0..2, filled from the front and compacted on removal, so empty slots only
	/// trail.
	/// </summary>
	private		TankButton[]	selectedTanks;
	private		TankButton[]	tankButtons;

	/// <summary>
	/// Count of filled pick slots and the next slot to fill; 3 means full.
	/// </summary>
	private 	int				selectedTankIndex;

	private		int				seed;
	/// <summary>
	/// Per-cell blocked flags, indexed by the cell's grid index, which Reset stores as the button's
	/// name.
	/// </summary>
	private		bool[]			_blockedTanks;
	private		bool			_lockedSelection;
	/// <summary>
	/// 0 for the blue player, 3 for red; added to a pick slot to address that player's tank in the
	/// match, so red's slot 1 is tank 4.
	/// </summary>
	private		int				invertOffset;
	private		Color			_originalCellColor;
	private		Vector2			_originalGridPos;

	void Awake()
	{
		// Saved on-screen position that ShowSelector tweens to and CompleteTankSelection tweens
		// away from.
		_originalGridPos		= panel.anchoredPosition;
	}

	/// <summary>
	/// Reseeds Unity's global random generator with a fresh seed, then fills all twelve slots: with
	/// the purchase, slots below the stock length get each stocked power in order and later slots
	/// random ones; without it, slots below iap_minCount get the empty power and the rest random
	/// picks. The array is then shuffled.
	/// </summary>
	private SupportPower[] GetRandomPowers( int count , bool iap_purchased)
	{
		seed=Random.Range(0, 99999);
		Random.InitState (seed);

		int iap_offset = Game.Instance.iap_minCount;

		SupportPower[] rtnPowers = new SupportPower[MAX_AVAILABLE_TANKS];
		for (int i = 0; i < MAX_AVAILABLE_TANKS; i++)
		{
			if (iap_purchased && i<supportPowers.Length) {
				rtnPowers [i] = Instantiate (supportPowers [i]);
			} else if(!iap_purchased && i<iap_offset) { 
				rtnPowers [i] = Instantiate (emptySupportPower);
			} else {
				rtnPowers [i] = Instantiate (supportPowers [Random.Range (0, supportPowers.Length)]);
			}

		}
		rtnPowers = ShuffleSupportArrary (rtnPowers);

		return rtnPowers;
	}

	/// <summary>
	/// Rebuilds the grid for a new round: destroys old cells, clears blocked flags and picks, deals
	/// new powers and creates twelve cells whose two buttons both call SelectTank.
	/// </summary>
	public void Reset(bool bluePlayer)
	{
		_lockedSelection		= false;
		invertOffset			= bluePlayer ? 0 : 3;
		tankPreview1.tankImage.sprite = bluePlayer ? tankPreview1.blueTank : tankPreview1.redTank;
		tankPreview2.tankImage.sprite = bluePlayer ? tankPreview2.blueTank : tankPreview2.redTank;
		tankPreview3.tankImage.sprite = bluePlayer ? tankPreview3.blueTank : tankPreview3.redTank;

		TankButton[] btns	= tankGrid.transform.GetComponentsInChildren<TankButton>();
		if (btns != null && btns.Length > 0)
		{
			for (int i = 0; i < btns.Length; i++)
			{
				Destroy(btns[i].gameObject);
			}
		}

		_blockedTanks			= new  bool[MAX_AVAILABLE_TANKS];
		selectedTanks			= new TankButton[3];
		selectedTankIndex		= 0;


		SupportPower[] powers = GetRandomPowers(MAX_AVAILABLE_TANKS,DebugPanel.IAP_PURCHASED);

		tankButtons			= new TankButton[MAX_AVAILABLE_TANKS];
		for (int i = 0; i < MAX_AVAILABLE_TANKS; i++)
		{
			// The per-iteration local gives each lambda its own cell; capturing i instead would
			// see its final value of 12.
			TankButton tankButton				= tankButtons[i] = Instantiate(tankButtonPrefab, tankGrid.transform).GetComponent<TankButton>();
			// LockTank, UnlockTank and CompleteTankSelection parse this name back into a
			// _blockedTanks index.
			tankButtons[i].name					= i.ToString();
			tankButtons[i].supportIconUI.supportPower	= powers[i];
			tankButtons[i].supportWeaponText.text		= powers[i].supportType.ToString();
			tankButtons[i].tankImage.sprite				= bluePlayer ? tankButtons[i].blueTank : tankButtons[i].redTank;
			tankButtons[i].tankImage.enabled	= true;
			tankButtons[i].graveImage.enabled	= false;
			tankButtons[i].locked				= false;
			tankButtons[i].button.onClick.AddListener( () => { SelectTank( tankButton ); } );
			tankButtons[i].subButton.onClick.AddListener( () => { SelectTank( tankButton ); } );

			// Overwritten on every cell, so the last cell's panel color is the one DeselectTank
			// restores.
			_originalCellColor					= tankButtons[i].panel.color;
		}
	}
		
	/// <summary>
	/// Fisher-Yates shuffle in place using Unity's Random. Each step picks an index below
	/// currentIndex before decrementing, so an element may swap with itself; with 12 items the
	/// first pick is 0..11 and goes to slot 11.
	/// </summary>
	private SupportPower[] ShuffleSupportArrary( SupportPower[] array )
	{
			// While there remain elements to shuffle…
			int currentIndex = array.Length;
			int randomIndex = currentIndex;
			SupportPower temporaryValue  = null;

			while (0 != currentIndex) {

				// Pick a remaining element…
				randomIndex = (int)Mathf.Floor (Random.value * currentIndex);
				currentIndex--;

				// And swap it with the current element.
				temporaryValue = array [currentIndex];
				array [currentIndex] = array [randomIndex];
				array [randomIndex] = temporaryValue;
			}

		return array;

	}

	void Update()
	{

	}

	/// <summary>
	/// Reopens the selector for another round; dead is indexed by pick slot 0..2.
	/// </summary>
	public void ShowSelector( bool[] dead, Fixed[] charge )
	{
		_lockedSelection	= false;

		if (blockDeadTanks)
		{
			// Walks from slot 2 down, since deselecting a slot compacts only the slots after it,
			// leaving unchecked lower slots in place.
			for (int i = 2; i >= 0; i--)
			{
				if (selectedTanks[i] != null && dead[i])
				{
					LockTank(selectedTanks[i]);
					DeselectTank(selectedTanks[i], i);
				}
			}
		}
			
		// Puts the panel at a y of its height minus the canvas height, then tweens it to the saved
		// position over 0.5 seconds.
		panel.anchoredPosition	= new Vector2(0, -TankUI.CanvasSize().y + panel.sizeDelta.y);
		DDTween.TweenPosition(panel, DDTween.EaseType.EaseIn, 0.5f, _originalGridPos);

		// Pairs the i-th child cell with _blockedTanks[i]; only cells whose locked state differs
		// change, and a changed cell loses its pick.
		TankButton[] tankButtons	= tankGrid.transform.GetComponentsInChildren<TankButton>();
		for (int i = tankButtons.Length - 1; i >= 0; i--)
		{
			if (tankButtons[i].locked != _blockedTanks[i])
			{
				if (_blockedTanks[i]) LockTank(tankButtons[i]);
				else UnlockTank(tankButtons[i]);
				int slot	= System.Array.IndexOf(selectedTanks, tankButtons[i]);
				if (slot >= 0) DeselectTank(tankButtons[i], slot);
			}
		}

		// The ready button starts grey with "Pick 3" and turns green with "Ready" only if slot 2
		// still holds a pick.
		readyButtonText.text	= "Pick 3";
		readyButton.GetComponent<Image>().color		= new Color(0.4f, 0.4f, 0.4f);
		readyButton.transform.Find("Text").GetComponent<Text>().color	= Color.gray;

		// Re-shows this player's tanks for slots still filled after the removals above.
		if (selectedTanks[0] != null)
		{
			Game.Instance.CurrentMatch.ShowTank(0 + invertOffset, true);
		}
		if (selectedTanks[1] != null)
		{
			Game.Instance.CurrentMatch.ShowTank(1 + invertOffset, true);
		}
		if (selectedTanks[2] != null)
		{
			readyButtonText.text	= "Ready";
			readyButton.GetComponent<Image>().color		= new Color(0.55f, 0.88f, 0f);
			readyButton.transform.Find("Text").GetComponent<Text>().color	= Color.white;
			Game.Instance.CurrentMatch.ShowTank(2 + invertOffset, true);
		}


	}

	/// <summary>
	/// Ignored once selection is confirmed. A locked cell plays the error sound; a cell already
	/// picked is deselected; otherwise the cell goes into the next free slot if fewer than three
	/// are picked, and that slot's match preview shows its tank and power.
	/// </summary>
	public void SelectTank( TankButton tankButton )
	{
		if (!_lockedSelection)
		{
			if (!tankButton.locked)
			{
				for (int i = 2; i >= 0; i--)
				{
					if (selectedTanks[i] == tankButton)
					{
						DeselectTank(tankButton, i);
						return;
					}
				}

				if (selectedTankIndex < 3)
				{
					Game.Instance.CurrentMatch.ShowTank(selectedTankIndex + invertOffset, true);
					Game.Instance.CurrentMatch.SetTankPreviewSupportPower(selectedTankIndex + invertOffset, tankButton.supportIconUI.supportPower);
					
					// Pitch rises 0.98, 0.99, 1.0 with each pick; the third pick turns the ready
					// button green.
					switch (selectedTankIndex)
					{
					case 0:
						if (OptionsPanel.EnableSFX)
							JaldaFen.DDAudio.PlayEffect(selectTankSFX, Vector3.zero, 1.0f, 0.98f);
						readyButtonText.text	= "Pick 3";
						break;
					case 1:
						if (OptionsPanel.EnableSFX)
							JaldaFen.DDAudio.PlayEffect(selectTankSFX, Vector3.zero, 1.0f, 0.99f);
						readyButtonText.text	= "Pick 3";
						break;
					case 2:
						if (OptionsPanel.EnableSFX)
							JaldaFen.DDAudio.PlayEffect(selectTankSFX, Vector3.zero, 1.0f, 1.0f);
						readyButtonText.text	= "Ready";
						readyButton.GetComponent<Image>().color		= new Color(0.55f, 0.88f, 0f);
						readyButton.transform.Find("Text").GetComponent<Text>().color	= Color.white;
						break;
					}

					// Fills the slot then advances the count; yellow marks the cell as picked.
					selectedTanks[selectedTankIndex++]	= tankButton;
					tankButton.panel.color				= Color.yellow;
				}
			}
			else
			{
				if (OptionsPanel.EnableSFX)
					DDAudio.PlayEffect(errorSelectionSFX, Vector3.zero);
			}
		}
	}

	/// <summary>
	/// Removes slot tankIndex and shifts later picks down, moving their preview powers with them.
	/// With picks A, B, C and slot 0 removed, slots become B, C, empty, previews 0 and 1 take B's
	/// and C's powers, and preview tank 2 is hidden.
	/// </summary>
	public void DeselectTank( TankButton tankButton, int tankIndex )
	{
		if (!_lockedSelection)
		{
			readyButton.GetComponent<Image>().color			= new Color(0.4f, 0.4f, 0.4f);
			readyButton.transform.Find("Text").GetComponent<Text>().color	= Color.gray;

			for (int i = tankIndex; i < 2; i++)
			{
				if (selectedTanks[i + 1] != null)
				{
					switch ( i )
					{
						case 0:
							Game.Instance.CurrentMatch.SetTankPreviewSupportPower(i + invertOffset, selectedTanks[i + 1].supportIconUI.supportPower);
							break;
						case 1:
							Game.Instance.CurrentMatch.SetTankPreviewSupportPower(i + invertOffset, selectedTanks[i + 1].supportIconUI.supportPower);
							break;
					}
				}
				selectedTanks[i]                = selectedTanks[i + 1];
			}
			selectedTanks[2]                    = null;
			selectedTankIndex--;

			// After the decrement the count equals the slot left empty at the end, so that preview
			// tank is hidden; pitch drops with fewer picks.
			switch (selectedTankIndex)
			{
			case 0:
				if (OptionsPanel.EnableSFX)
					JaldaFen.DDAudio.PlayEffect(deselectTankSFX, Vector3.zero, 1.0f, 0.98f);
				readyButtonText.text	= "Pick 3";
				Game.Instance.CurrentMatch.ShowTank(0 + invertOffset, false);
				break;
			case 1:
				if (OptionsPanel.EnableSFX)
					JaldaFen.DDAudio.PlayEffect(deselectTankSFX, Vector3.zero, 1.0f, 0.99f);
				readyButtonText.text	= "Pick 3";
				Game.Instance.CurrentMatch.ShowTank(1 + invertOffset, false);
				break;
			case 2:
				if (OptionsPanel.EnableSFX)
					JaldaFen.DDAudio.PlayEffect(deselectTankSFX, Vector3.zero, 1.0f, 1.0f);
				readyButtonText.text	= "Pick 3";
				Game.Instance.CurrentMatch.ShowTank(2 + invertOffset, false);
				break;
			}

			tankButton.panel.color						= _originalCellColor;
		}
	}
	
	/// <summary>
	/// Flags the cell blocked, swaps its normal and disabled colors so it looks disabled while
	/// still reaching SelectTank's error path, and shows the grave instead of the tank and power.
	/// </summary>
	private void LockTank(TankButton tankButton)
	{
		_blockedTanks[int.Parse(tankButton.name)]	= true;
		tankButton.locked							= true;
	
		Color color										= tankButton.button.colors.disabledColor;
		ColorBlock colorBlock							= tankButton.button.colors;
		colorBlock.disabledColor						= tankButton.button.colors.normalColor;
		colorBlock.normalColor							= color;
		colorBlock.highlightedColor						= color;
		tankButton.button.colors						= colorBlock;

		tankButton.tankImage.enabled					= false;
		tankButton.graveImage.enabled					= true;
		tankButton.supportWeaponText.enabled			= false;
		tankButton.supportIconUI.supportBack.gameObject.SetActive(false);
	}

	/// <summary>
	/// Undoes LockTank; the same color exchange restores the original colors on a cell LockTank
	/// changed, which ShowSelector ensures by calling it only when the locked state differs.
	/// </summary>
	private void UnlockTank(TankButton tankButton)
	{
		_blockedTanks[int.Parse(tankButton.name)]	= false;
		tankButton.locked							= false;

		Color color										= tankButton.button.colors.disabledColor;
		ColorBlock colorBlock							= tankButton.button.colors;
		colorBlock.disabledColor						= tankButton.button.colors.normalColor;
		colorBlock.normalColor							= color;
		colorBlock.highlightedColor						= color;
		tankButton.button.colors						= colorBlock;

		tankButton.tankImage.enabled					= true;
		tankButton.graveImage.enabled					= false;
		tankButton.supportWeaponText.enabled			= true;
		tankButton.supportIconUI.supportBack.gameObject.SetActive(true);
	}

	/// <summary>
	/// With all three slots filled, freezes the picks, plays sound and voice, optionally blocks the
	/// picked cells, hides the previews, slides the panel out and passes the three powers to the
	/// match in slot order; otherwise plays the error sound.
	/// </summary>
	public void CompleteTankSelection()
	{
		if (selectedTanks[0] != null && selectedTanks[1] != null && selectedTanks[2] != null)
		{
			_lockedSelection		= true;

			if (OptionsPanel.EnableSFX)
				JaldaFen.DDAudio.PlayEffect(readySelectionSFX, Vector3.zero);

			if (OptionsPanel.EnableSFX)
				JaldaFen.DDAudio.PlayEffect(readySelectionVO, Vector3.zero);

			// These flags take effect on the cells the next time ShowSelector runs.
			if (blockUsedTanks)
			{
				_blockedTanks[int.Parse(selectedTanks[0].name)]		= true;
				_blockedTanks[int.Parse(selectedTanks[1].name)]		= true;
				_blockedTanks[int.Parse(selectedTanks[2].name)]		= true;
			}
			tankPreview1.gameObject.SetActive(false);
			tankPreview2.gameObject.SetActive(false);
			tankPreview3.gameObject.SetActive(false);
			
			panel.anchoredPosition	= _originalGridPos;
			// Reverses the ShowSelector tween, moving the panel back to its off-screen start.
			DDTween.TweenPosition(panel, DDTween.EaseType.EaseIn, 0.5f, new Vector2(0, -TankUI.CanvasSize().y + panel.sizeDelta.y));

			SupportPower[] powers		= new SupportPower[]{ selectedTanks[0].supportIconUI.supportPower, selectedTanks[1].supportIconUI.supportPower, selectedTanks[2].supportIconUI.supportPower };
			Game.Instance.CurrentMatch.SetPlayerSupportPowers(powers);
			Game.Instance.CurrentMatch.SetMatchState(Match.MatchState.TankSelect);
		}
		else
		{
			if (OptionsPanel.EnableSFX)
				DDAudio.PlayEffect(errorSelectionSFX, Vector3.zero);
		}
	}
}
