/*
 * Runs one crate on the fixed tick, from its release until a tank collects it. StartDrop or
 * PlaceImediate sets the spawn point, the power and the icons. FixedTick then carries the chute
 * with the plane for the delay, tweens it down over ITEM_DROP_TIME, swaps it for the crate and
 * loops a hop. CollectDrop scatters the box parts, activates the power on the collecting tank and
 * destroys the object, and OnDestroy then unregisters the crate from ItemDropManager. Random
 * choices that shape play use the match's Randoom.
 */
#region Using Directives

using System.Linq                ;

using UnityEngine      ;
using UnityEngine.UI   ;

using JaldaFen ;

#endregion

///
/// An object that is placed into the map during the match and provides a pickup with a random power assigned that can be collected by players
/// 
public class ItemDrop : FancyObject
{
	#region Constants
	
	/// <summary>
	/// A hop rises and falls over HOP_TIME seconds and peaks HOP_HEIGHT above rest. The crate then
	/// waits HOP_INTERVAL seconds, so one full cycle takes 2.5 seconds.
	/// </summary>
	private static readonly Fixed HOP_TIME = (Fixed)0.5m ;

	private static readonly Fixed HOP_INTERVAL = (Fixed)2.0m ;
	
	private static readonly Fixed HOP_HEIGHT = (Fixed)0.85m ;
	
#endregion

#region Exposed Variables

	public JaldaFen.SFXGroup DropSFX      ;
	public JaldaFen.SFXGroup LandSFX      ;
	public JaldaFen.SFXGroup CollectedSFX ;
	public JaldaFen.SFXGroup SmashedSFX   ;
	
	public GameObject ItemBoxParts       ;
	public ParticleSystem ItemBoxParticles ;

	public GameObject CrateChuteRoot     ;
	public GameObject CrateRoot          ;
	public GameObject TransparentChute   ;
	
	public Renderer[] SupportIcons ;

#endregion
	
#region Private Variables
	
	private const float CHUTE_FADE_TIME = 0.25f ;

	private bool _collected ;
	private bool _onGround  ;
	private bool _dropping  ;
	
	private SupportPower _supportPower ;

	private ItemDropPlane _dropPlane ;
	
	private Fixed _delay      ;
	private Fixed _fallTimer  ;
	
	/// <summary>
	/// These are local offsets from the root. _restPostion is where the crate sits on the ground,
	/// and _originalPosition is where the chute begins its fall.
	/// </summary>
	private Fixed3 _restPostion     ;
	private Fixed3 _originalPosition ;
	private Fixed2 _spawnPosition ;
	
	private ItemDropPart[] _itemDropParts ;

	private Fixed _rotX ;
	private Fixed _rotY ;
	private Fixed _rotZ ;
	
	private Fixed _hopTimer ;

    private bool _fadeChute ;
    private float _chuteFadeTimer ;
	private Renderer[] _chuteChildRenderers ;

#endregion

#region Accessors
	
	public bool collected { get { return _collected ; } }
	
	public Fixed2 spawnPos { get { return _spawnPosition ; } }
	
	/// <summary>
	/// The parts get kinematic box bodies with mass 0.1 and drag 0.2, so they hold still inside the
	/// crate until fired. The crate and the whole object stay hidden until one of the placement
	/// methods activates them.
	/// </summary>
	protected override void Awake()
	{
		base.Awake() ;

		_itemDropParts = ItemBoxParts.GetComponentsInChildren<ItemDropPart>() ;
		
		for (int i = 0 ; i < _itemDropParts.Length ; ++i)
		{
			_itemDropParts[i].InitRigidbody(ItemDropPart.BodyType.Box, 0.1f, 0.2f) ;
		}

		_chuteChildRenderers = TransparentChute.GetComponentsInChildren<Renderer>() ;
			
		CrateRoot.SetActive(false) ;
		gameObject.SetActive(false) ;
	}
	
	public void PlaceImediate(Fixed3 spawnPosition, SupportPower powerReference)
	{
		// The x and z coordinates are kept as the key that ItemDropManager compares with its spawn
		// points to decide whether a point is occupied.
		_spawnPosition = new Fixed2(spawnPosition.x, spawnPosition.z) ;
		
		// The root sits on the floor at half the crate's height. During a drop only the child
		// roots move.
		position = new Fixed3(spawnPosition.x, extents.y/Fixed.Two, spawnPosition.z) ;

		_supportPower = powerReference ;
		
		for (int i = 0 ; i < SupportIcons.Length ; ++i)
		{
			// The icon shows the Random power's texture when the rules hide drops or when no power
			// is assigned. In that case the real power, picked at collection, stays unknown.
			SupportIcons[i].material.mainTexture = 
				(RulesPanel.ItemDropVisibility == RulesPanel.ItemVisibility.Random || _supportPower == null) 
					? SupportPowerManager.GetSupportPowerFromType(SupportPower.SupportType.Random).icon.texture 
					: powerReference.icon.texture ;
		}

		_collected = false ;
		
		gameObject.SetActive(true) ;
		
		CrateChuteRoot.SetActive(true) ;
		CrateRoot.transform.localPosition = _restPostion ;
		CrateRoot.transform.localRotation = FixedQuat.Euler(Fixed.Zero, Fixed.OneHundredAndEighty, Fixed.Zero) ;
		
		CrateChuteRoot.SetActive(false) ;
		CrateRoot.SetActive(true) ;
		TransparentChute.SetActive(false) ;
		
		_hopTimer = Fixed.Zero ;
		
		// Because the crate is marked as on the ground at once, FixedTick goes straight to the hop
		// loop and skips the fall.
		_onGround = true ;
	}

	public void StartDrop(Fixed3 startPosition, SupportPower powerReference, Fixed delay, ItemDropPlane dropPlane)
	{
		_spawnPosition = new Fixed2(startPosition.x, startPosition.z) ;
		
		position = new Fixed3(startPosition.x, extents.y/Fixed.Two, startPosition.z) ;

		_dropPlane = dropPlane ;
		_delay     = delay ;
		
		_supportPower = powerReference ;
		
		for (int i = 0 ; i < SupportIcons.Length ; ++i)
		{
			SupportIcons[i].material.mainTexture = 
				(RulesPanel.ItemDropVisibility == RulesPanel.ItemVisibility.Random || _supportPower == null) 
					? SupportPowerManager.GetSupportPowerFromType(SupportPower.SupportType.Random).icon.texture 
					: powerReference.icon.texture ;
		}
		
		_collected = false ;
		
		_fallTimer = ItemDropManager.ITEM_DROP_TIME ;
		
		Randoom random = Game.Instance.CurrentMatch.random ;

		// Each target angle is drawn between 45 and 85 degrees, and a second draw gives it a
		// random sign.
		_rotX = random.Next(45, 85, "ItemDrop:StartDrop:_rotX") * (random.Next(0, 2, "ItemDrop:StartDrop:_rotX") == 0 ? Fixed.One : -Fixed.One) ;
		_rotY = random.Next(45, 85, "ItemDrop:StartDrop:_rotY") * (random.Next(0, 2, "ItemDrop:StartDrop:_rotY") == 0 ? Fixed.One : -Fixed.One) ;
		_rotZ = random.Next(45, 85, "ItemDrop:StartDrop:_rotZ") * (random.Next(0, 2, "ItemDrop:StartDrop:_rotZ") == 0 ? Fixed.One : -Fixed.One) ;
		
		// Position was just set to these same coordinates, so _restPostion is zero.
		// _originalPosition is (0, start height minus half the crate height, 0): a start height of
		// 15 and a crate height of 1 put the chute 14.5 above the crate.
		_restPostion = new Fixed3(startPosition.x, extents.y/Fixed.Two, startPosition.z) - position ;
		
		_originalPosition = startPosition - position ;
		
		// While the delay runs, the chute sits at the plane's offset from this drop, so it appears
		// to be carried by the plane.
		CrateChuteRoot.transform.localPosition = _dropPlane.transform.localPosition - position ;
		
		gameObject.SetActive(true) ;
		
		CrateChuteRoot.SetActive(true) ;
		
		if (OptionsPanel.EnableSFX) DDAudio.PlayEffect(DropSFX, Game.AdjustAudioPosition(CrateChuteRoot.transform.position)) ;
		
		_dropping = true ;
	}
	
	public void CollectDrop(Tank collectTank)
	{
		// The guard makes the counter, the effects and the power fire only once, even if several
		// tanks reach the crate.
		if (_collected) return;
		
		_collected = true ;
		
		Game.Instance.CurrentMatch.SetDropCounter();
		
		// The particles are detached so they survive the Destroy below, and they are destroyed
		// once their own duration ends.
		ItemBoxParticles.transform.parent = null ;
		ItemBoxParticles.gameObject.SetActive(true) ;
		Destroy(ItemBoxParticles.gameObject, ItemBoxParticles.main.duration) ;
		
		for (int i = 0 ; i < _itemDropParts.Length ; ++i)
		{
			_itemDropParts[i].transform.parent = null ;
			// A tank moving at speed 3 gives a force of 6 here, which Fire halves to 3. Slower
			// tanks are treated as speed 1, giving 2. Delays of up to 0.1 seconds stagger the
			// parts.
			_itemDropParts[i].Fire(
				collectTank.transform.position, 
				Mathf.Max((float)collectTank.velocity.magnitude, 1.0f) * 2f,
				0f,
				Random.Range(0.0f, 0.1f)) ;
		}
		
		// A drop with no assigned power gets one only now, drawn from the match's random source.
		if (_supportPower == null)
		{
			_supportPower = SupportPowerManager.GetRandomSupportPowerRef(Game.Instance.CurrentMatch.random, 0);
		}
		
		collectTank.supportPower.Activate(gameObject, Game.Instance.CurrentMatch.random, Fixed2.zero, _supportPower.supportType) ;
		
		if (OptionsPanel.EnableSFX) DDAudio.PlayEffect(CollectedSFX, Game.AdjustAudioPosition(transform.position)) ;
		
		if (OptionsPanel.EnableSFX) DDAudio.PlayEffect(SmashedSFX,   Game.AdjustAudioPosition(transform.position)) ;
		
		Destroy( gameObject ) ;
	}

	public override void FixedTick()
	{
		base.FixedTick();

		if (_onGround)
		{
			Fixed3 crateRootPosition = _restPostion ;
			
			_hopTimer += Game.FixedTickTime ;
			
			if (_hopTimer >= Fixed.Zero)
			{
				if (_hopTimer < HOP_TIME)
				{
					// hopFactor is sin(pi*t/HOP_TIME). At t = 0.25 it reaches 1, which lifts the
					// crate by the full 0.85.
					Fixed hopFactor = Fixed.Sin(Fixed.Pi*(_hopTimer/HOP_TIME)) ;
					
					crateRootPosition.y += HOP_HEIGHT*hopFactor ;
					
					CrateRoot.transform.localPosition = crateRootPosition ;
					
					Fixed squish = new Fixed(5) ;
					
					// The tilt about X is 5*hopFactor degrees while hopFactor is at most 0.5, and
					// its sign flips above that. The crate therefore leans one way near the ground
					// and the other way near the top, reaching -5 degrees at the peak.
					if (Fixed.Half < hopFactor) squish = -squish ;
					
					CrateRoot.transform.localRotation = FixedQuat.Euler(squish*hopFactor, Fixed.OneHundredAndEighty, Fixed.Zero) ;
				}
				else
				{
					if (OptionsPanel.EnableSFX) DDAudio.PlayEffect(LandSFX, Game.AdjustAudioPosition(transform.position), 0.5f) ;
				
					// The negative timer counts back up to zero, which gives the rest period
					// before the next hop.
					_hopTimer = -HOP_INTERVAL ;
				}
			}
		}
		else if (_dropping)
		{
			if (_delay > Fixed.Zero)
			{
				_delay -= Game.FixedTickTime ;
					
				CrateChuteRoot.transform.localPosition = _dropPlane.transform.localPosition - position ;
					
				// When the delay runs out, the chute breaks away from the plane and snaps to its
				// release point above the crate.
				if (_delay <= Fixed.Zero) CrateChuteRoot.transform.localPosition = _originalPosition ;
			}
			else if (_fallTimer > Fixed.Zero)
			{
				_fallTimer -= Game.FixedTickTime ;
					
				if (_fallTimer <= Fixed.Zero)
				{
					if (OptionsPanel.EnableSFX) DDAudio.PlayEffect(LandSFX, Game.AdjustAudioPosition(transform.position)) ;
						
					CrateRoot.transform.localPosition = _restPostion ;
					CrateRoot.transform.localRotation = FixedQuat.Euler(Fixed.Zero, Fixed.OneHundredAndEighty, Fixed.Zero) ;
					
					CrateChuteRoot.SetActive(false) ;
					CrateRoot.SetActive(true) ;

                    _fadeChute = true ;
                    // The chute fade timer starts at 0.75. Its first 0.5 seconds cover the first
                    // hop, and after that the transparent chute is shown and fades over 0.25
                    // seconds.
                    _chuteFadeTimer = CHUTE_FADE_TIME + (float)HOP_TIME ;
						
					_hopTimer = Fixed.Zero ;
					
					_onGround = true ;
				}
				else
				{
					const FixedTweenType tweenType = FixedTweenType.QuadraticOut ;
						
					// The countdown _fallTimer is passed as the tween time, between _restPostion
					// and _originalPosition. On the landing tick the crate is set exactly to
					// _restPostion and upright.
					CrateChuteRoot.transform.localPosition = Fixed3.Interpolate(tweenType, _restPostion, _originalPosition, _fallTimer, ItemDropManager.ITEM_DROP_TIME) ;
					CrateChuteRoot.transform.localRotation = FixedQuat.Euler(
						FixedTween.Interpolate(tweenType, Fixed.Zero,          _rotX, _fallTimer, ItemDropManager.ITEM_DROP_TIME),
						FixedTween.Interpolate(tweenType, Fixed.OneHundredAndEighty, _rotY, _fallTimer, ItemDropManager.ITEM_DROP_TIME),
						FixedTween.Interpolate(tweenType, Fixed.Zero,          _rotZ, _fallTimer, ItemDropManager.ITEM_DROP_TIME)) ;
				}
			}
		}

        // The property block is read from the first chute renderer and then applied to all of
        // them. This fade uses frame time, not the fixed tick.
        if (_fadeChute && _chuteFadeTimer > 0f)
        {
            MaterialPropertyBlock propBlock = new MaterialPropertyBlock() ;

            _chuteChildRenderers[0].GetPropertyBlock(propBlock) ;

            _chuteFadeTimer -= Time.deltaTime ;

            // Lerp clamps the alpha, so it stays 1 while more than 0.25 seconds remain. With 0.1
            // seconds left the alpha is 0.4.
            propBlock.SetFloat("_Alpha", Mathf.Lerp(0f, 1f, _chuteFadeTimer/CHUTE_FADE_TIME)) ;
            
            for (int i = 0 ; i < _chuteChildRenderers.Length ; i++) _chuteChildRenderers[i].SetPropertyBlock(propBlock) ;
            
            if (_chuteFadeTimer <= 0f) TransparentChute.SetActive(false) ;
            else if (_chuteFadeTimer <= CHUTE_FADE_TIME) TransparentChute.SetActive(true) ;
        }
	}

	/// <summary>
	/// Unregistering here covers every way a crate can be destroyed, not only collection.
	/// </summary>
	private void OnDestroy()
	{
		ItemDropManager.RemoveItemDrop(this) ;
	}
}
#endregion
