/*
 * Flies a plane in a straight line across a drop point over FLIGHT_TIME seconds and then hides it.
 * BeginFlight picks the path and plays the flyby sound, and Update moves the plane along the path
 * every frame.
 */
using UnityEngine ;

using JaldaFen ;

///
/// A landing craft that plays an SFX for effect and flys over the map during a match to let players know where an ItemDrop will land.
///
public partial class ItemDropPlane : MonoBehaviour
{
    public static readonly Fixed FLIGHT_TIME = (Fixed)5m ;
	private const float FLIGHT_DISTANCE = 60f ;

	public JaldaFen.SFXGroup jetFlyBySFX ;

    private bool _flying ;

    private float _lerpTime ;

    private Vector2 _startPos, _endPos ;

    private void Awake()
    {
        gameObject.SetActive(false) ;
    }
    
    public void BeginFlight(Vector2 dropPosition)
    {
        gameObject.SetActive(true) ;
        
        // The half-length is 0.5*5*60 = 150, so the path is 300 units long and is covered in 5
        // seconds. Its midpoint, reached at 2.5 seconds, is the drop position.
        Vector2 travelVector = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized*(0.5f*(float)FLIGHT_TIME*FLIGHT_DISTANCE) ;
        
        _startPos = dropPosition - travelVector ;
        _endPos   = dropPosition + travelVector ;

        _lerpTime = 0f ;

        _flying = true ;
        
        if (OptionsPanel.EnableSFX) DDAudio.PlayEffect(jetFlyBySFX, Game.AdjustAudioPosition(new Vector3(dropPosition.x, (float)ItemDropManager.ITEM_DROP_HEIGHT, dropPosition.y)), 1f, Random.Range(0.85f, 1.15f)) ;
        
        transform.localPosition = new Vector3(_startPos.x, 0f, _startPos.y) ;
    }
    
    private void Update()
    {
        if (_flying)
        {
            _lerpTime += Time.deltaTime ;

            // Vector2.Lerp clamps its factor, so the plane stops at _endPos when time runs over.
            Vector2 newPos = Vector2.Lerp(_startPos, _endPos, _lerpTime/(float)FLIGHT_TIME) ;
            
            transform.localPosition = new Vector3(newPos.x, (float)ItemDropManager.ITEM_DROP_HEIGHT, newPos.y) ;

			// The heading is built from world points through Game.rootTransform, so the nose
			// follows the path even when the root is rotated.
			Vector3 direction = (Game.rootTransform.TransformPoint(new Vector3(_endPos.x, 0f, _endPos.y)) - 
								 Game.rootTransform.TransformPoint(new Vector3(_startPos.x, 0f, _startPos.y))).normalized ;
            
            transform.forward = direction ;
            
            if (_lerpTime >= (float)FLIGHT_TIME)
            {
                _flying = false ;

                // The plane is deactivated at the end of its flight, not destroyed.
                gameObject.SetActive(false) ;
            }
        }
    }
}
