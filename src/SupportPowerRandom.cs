/*
 * Works like a slot machine: on activation it picks a concrete support power, either the requested
 * type or a random entry of _PowerSelection. It then spends fixed ticks cycling icons, plays an
 * ending countdown, and finally fires the chosen power. The activation arguments are stored so the
 * delayed FireCurrent can use them. Debug panel flags decide whether activation rolls at once, or
 * first selects a forced type and fires on a later call. While nothing is rolling, ticks are
 * passed on to the chosen power.
 */
using UnityEngine;

using JaldaFen;

public class SupportPowerRandom : SupportPower
{
	/// <summary>
	/// With these values each roll tick lasts 2 / 10 = 0.2 and each end tick lasts 1 / 3 of a time
	/// unit.
	/// </summary>
	private const int ROLL_COUNT = 10;
	private JaldaFen.Fixed ROLL_TIME = (JaldaFen.Fixed)2;
	private const int END_COUNT = 3;
	private JaldaFen.Fixed END_TIME = (JaldaFen.Fixed)1;

	[Header("Random Options")]
	public SFXGroup rollTickSFX;
	public SFXGroup rollMusic;
	public SFXGroup rollEndSFX;
	[SerializeField]
	private SupportPower[] _PowerSelection;
	private SupportPower _currentPower;
	private Sprite _originalIcon;
	private Color _originalColor;

	private JaldaFen.Fixed _rollTimer = JaldaFen.Fixed.Zero;
	private int _rollCounter;

	private JaldaFen.Fixed _endTimer = JaldaFen.Fixed.Zero;
	private int _endCounter;

	private GameObject _activateGameObject;
	private Randoom _activateRandom;
	private JaldaFen.Fixed2 _activateInputDirection;
	private AudioSource _rollMusicSource;
	private bool _selectedPower;

	public SupportPowerRandom()
	{
		_originalColor = Color.white;
	}

	public override bool active
	{
		get
		{
			// Counts as active while it tracks its own activity, while the chosen power is active,
			// or while a roll is in progress.
			return (_active > 0 || ((_currentPower != null) && _currentPower.active) || _rolling == true);
		}
	}

	public override void Reset(Tank tank, bool resetHits = false)
	{
		// Only a reset that clears hits tears down the chosen power and any roll music.
		if (resetHits && _currentPower != null)
		{
			if (_rollMusicSource != null)
			{
				_rollMusicSource.Stop();
				Destroy(_rollMusicSource.gameObject);
			}
			_rolling = false;
			ResetCurrent();
			_currentPower.ReleaseResources();
			Destroy(_currentPower);
			_currentPower = null;
		}

		_ReleaseResources();
		base.Reset(tank, resetHits);
	}

	protected override void _AllocateResources()
	{
	}

	protected override void _ReleaseResources()
	{
	}

	public override void Activate(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportPower.SupportType overrideType = SupportPower.SupportType.None)
	{
		// Saved so ResetCurrent can restore this slot's own icon and colour after the roll has
		// shown other powers.
		_originalIcon = this.icon;
		_originalColor = this.color;

		if (DebugPanel.ITEM_DROPS == false)
		{
			_fired = true;
			RollRandom(gameObject, random, inputDirection, overrideType);
		}
		else if(!_selectedPower)
		{
			// A first call with a concrete type only selects and rolls it; a later call fires it
			// once both countdowns have finished and the caller is not an item drop.
			if (overrideType != SupportPower.SupportType.None && overrideType != SupportPower.SupportType.Random)
			{
				_selectedPower = true;
				_hits = Fixed.One;
				
				RollRandom(gameObject, random, inputDirection, overrideType);
			}
		}
		else
		{
			if (_rollCounter <= 0 && _endCounter <= 0)
			{
				if (gameObject == null || gameObject.GetComponent<ItemDrop>() == null)
				{
					_selectedPower = false;
					FireCurrent(gameObject, random, inputDirection);
				}
			}
		}
	}

	private Sprite GetRandomIcon(Sprite currentIcon, out Color color)
	{
		SupportPower randomPower = null;
		do
		{
			randomPower = _PowerSelection[UnityEngine.Random.Range(0, _PowerSelection.Length)];
		} while (randomPower.icon == currentIcon || randomPower.supportType == SupportType.PowerUp);

		color = randomPower.color;
		return randomPower.icon;
	}

	public override void FixedTick()
	{
		base.FixedTick();

		if (_rollCounter > 0)
		{
			_rollTimer -= Game.FixedTickTime;
			if (_rollTimer <= JaldaFen.Fixed.Zero)
			{
				// The timer starts at zero, so the first tick after RollRandom lowers the counter
				// at once.
				_rollTimer = ROLL_TIME / (JaldaFen.Fixed)ROLL_COUNT;

				_rollCounter -= 1;
				if(_rollCounter > 0)
				{
					Color trueColor = Color.white;
					icon = GetRandomIcon(icon, out trueColor);
					color = trueColor;

					if (OptionsPanel.EnableSFX)
					{
						DDAudio.PlayEffect(rollTickSFX, Vector3.zero, 1f, 1f, 0f, false);
					}
				}
				else
				{
					if(_rollMusicSource != null)
					{
						_rollMusicSource.Stop();
						Destroy(_rollMusicSource.gameObject);
					}

					icon = _currentPower.icon;
					color = _currentPower.color;

					_endTimer = JaldaFen.Fixed.Zero;
					// One extra count, so END_COUNT sounds play before the counter reaches zero
					// and the power fires.
					_endCounter = (END_COUNT + 1);
				}
			}
		}
		else if(_endCounter > 0)
		{
			_endTimer -= Game.FixedTickTime;
			if (_endTimer <= JaldaFen.Fixed.Zero)
			{
				_endTimer = END_TIME / (JaldaFen.Fixed)END_COUNT;

				_endCounter -= 1;
				if (_endCounter > 0)
				{
					if (OptionsPanel.EnableSFX)
					{
						DDAudio.PlayEffect(rollEndSFX, Vector3.zero, 1f, 1f, 0f, false);
					}
				}
				else
				{
					// Fires here unless item drops are on and auto-fire is off; in that case
					// Activate fires the power later.
					if(!(DebugPanel.ITEM_DROPS && !DebugPanel.AUTO_FIRE))
					{
						FireCurrent(_activateGameObject, _activateRandom, _activateInputDirection);	
					}
					_rolling = false;
				}
			}
		}
		else if(_currentPower != null)
		{
			_currentPower.FixedTick();
		}
	}

	private void RollRandom(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection, SupportPower.SupportType supportType)
	{
		// No new roll starts while this power or its chosen power is still running.
		if (_active > 0)
		{
			return;
		}

		if ((_currentPower != null) && _currentPower.active)
		{
			return;
		}

		_rolling = true;

		if (OptionsPanel.EnableSFX)
		{
			_rollMusicSource = DDAudio.PlayEffect(rollMusic, Vector3.zero, 1f, 1f, 0f, true);
		}
		
		if (_currentPower != null)
		{
			_currentPower.ReleaseResources();
			Destroy(_currentPower);
		}

		Debug.Log("Roll Random: ( " + supportType + " )");

		if (supportType != SupportPower.SupportType.None && supportType != SupportPower.SupportType.Random)
		{
			_currentPower = Instantiate(SupportPowerManager.GetSupportPowerFromType(supportType));
		}
		else
		{
			_currentPower = Instantiate(_PowerSelection[random.Next(_PowerSelection.Length, "SupportPower:RollRandom")]);
		}
		_currentPower.tank = tank;

		// Update the turret direction to reflect the Tank direction if possible, otherwise SupportPower direction
		if (gameObject != null && gameObject.GetComponent<Tank>() != null)
		{
			inputDirection = gameObject.GetComponent<Tank>().direction;
			gameObject = null;
		}
		_activateGameObject = gameObject;
		_activateRandom = random;
		_activateInputDirection = inputDirection;

		_rollTimer = JaldaFen.Fixed.Zero;
		
		if (DebugPanel.RAND_ITEMS)
		{
			_rollCounter = ROLL_COUNT;
		}
		else
		{
			// Without RAND_ITEMS the roll lasts one tick and shows no random icons.
			_rollCounter = 1;
		}
	}

	private void FireCurrent(GameObject gameObject, Randoom random, JaldaFen.Fixed2 inputDirection)
	{
		_currentPower.Activate(gameObject, random, inputDirection, SupportType.None);

		// A nuke is dropped from _currentPower right after firing, so Reset and later rolls do not
		// release or destroy it.
		if(_currentPower.supportType == SupportType.Nuke)
		{
			_currentPower = null;
		}

		ResetCurrent();
	}

	private void ResetCurrent()
	{
		// Clears the hits, the stored activation arguments and both counters, and restores the
		// original icon and colour.
		_hits = JaldaFen.Fixed.Zero;
		_activateGameObject = null;
		_activateRandom = null;
		_activateInputDirection = JaldaFen.Fixed2.zero;
		_rollCounter = 0;
		_endCounter = 0;

		icon = _originalIcon;
		color = _originalColor;

		_selectedPower = false;
	}
}
