/*
 * Draws a tank's shot-power gauge on the ground: up to nine segments followed by an arrowhead.
 * Their number, size and color depend on where the force magnitude falls between the physics power
 * limits. The static Show, Hide and showing members all go through one instance that is found on
 * first use. Awake builds the segment array that _Show and _Hide walk. _Show also moves a
 * highlight along the lit segments and plays a sound when the lit count changes.
 */
using UnityEngine;
using JaldaFen;

public class TankArrow : MonoBehaviour {
#region Serialized
#region Values
	private const int DRAG_ARROW_PARTS_COUNT = 9;
	[SerializeField] private float	TankGap = 0.6f;//distance from the center(surface) of the tank, in arrow direction.
	[SerializeField] private Renderer Part;
	[SerializeField] private float	PartGap = 0.1f;//distane between each part
	[SerializeField] private float	PartWidthMin = 0.5f;//drag gesture min/max width
	[SerializeField] private float	PartWidthMax = 1f;
	[SerializeField] private float	PartLengthMin = 0.2f;//drag gesture min/max length per part
	[SerializeField] private float	PartLengthMax = 0.4f;
	[SerializeField] private Renderer Arrow;
	[SerializeField] private float	ArrowWidthMin = 1f;//aim gesture min/max width
	[SerializeField] private float	ArrowWidthMax = 2f;
	[SerializeField] private float	ArrowLengthMin = 1f;//aim gesture min/max length
	[SerializeField] private float	ArrowLengthMax = 1.5f;
	[SerializeField] private int HighlightAfterPart = 1;
	[SerializeField] private float	HighlightScale = 1.2f;//scale up the active part
	[SerializeField] private float	HighlightSpeedFast = 20f;//the speed at which the highlight scale moves through the parts of the gesture, at max charge
	[SerializeField] private float	HighlightSpeedSlow = 0.5f;//the spped at which the highlight scale moves through the parts of the gesture, at min charge.
	private float HighlightPause = 0.2f;
	[SerializeField] private float	HighlightWhite = 0.5f;
	[SerializeField] private Color	MinColor = Color.green;//colors when at min charge
	[SerializeField] private Color	MinColorHighlight = Color.green;
	[SerializeField] private Color	MedColor = Color.yellow;//colors when at med charge
	[SerializeField] private Color	MedColorHighlight = Color.green;
	[SerializeField] private Color	MaxColor = Color.red;//colors when at max charge
	[SerializeField] private Color	MaxColorHighlight = Color.green;
#region Audio
	[SerializeField] private SFXGroup PlinkSFX;
#endregion


	#endregion
#endregion

	#region Public
	public static bool showing {
		get { return _Instance.Arrow.gameObject.activeSelf; }
	}
	public static void Show(Tank tank, Vector2 force) {
		_Instance._Show(tank,force);
	}
	public static void Hide() {
		_Instance._Hide();
	}
	#endregion

	#region MonoBehaviour
	void Awake() {
		// Keeps local values under Game.rootTransform and zeroes local x and z, so positions set
		// in _Show are measured from the root's origin.
		transform.SetParent(Game.rootTransform,false);
		Vector3 v = transform.localPosition;
		transform.localPosition = new Vector3(0f,v.y,0f);
		_partScaleZ = Part.transform.localScale.y;
		_parts = new Renderer[DRAG_ARROW_PARTS_COUNT];
		_parts[0] = Part;
		// Slot 0 is the serialized Part itself; slots 1 to 8 are inactive clones placed under this
		// transform.
		for(int i = 1; i < _parts.Length; ++i) {
			Renderer r = Object.Instantiate(Part.gameObject).GetComponent<Renderer>();
			r.transform.SetParent(transform, false);
			r.gameObject.SetActive(false);
			r.name = Part.name + i.ToString();
			_parts[i] = r;
		}
	}
	#endregion

	#region Privates
	private static TankArrow _Instance {
		get {
			if(__instance == null)
				__instance = FindObjectOfType(typeof(TankArrow))as TankArrow;
			return __instance;
		}
	}
	static TankArrow __instance = null;
	private Renderer[]	_parts;
	private int		_previousPartCount;
	private int		_dragCurrent = 1;
	private float		_dragTimer;
	private float		_partScaleZ = 1f;
	private void _Show(Tank tank, Vector2 force) {
		Arrow.gameObject.SetActive(true);
		Vector2 direction = force.normalized;
		// Segments begin TankGap beyond the tank's edge along the force direction. The Vector2's y
		// maps to local z below.
		Vector2 start = tank.positionXZ + direction*(tank.radius + TankGap);
		Quaternion arrowRot = Quaternion.Euler(new Vector3(90f,Game.VecAngle(force),90f));
		Quaternion partRot = Quaternion.Euler(new Vector3(270f,Game.VecAngle(force),0f));
		jFiz.TankFizz t = jFiz.TankThings;
		float f = 0f;
		float mag = force.magnitude;
		float minPower = t.PowerMin;
		// Below PowerMin, f stays 0. With PowerMin 2, PowerMax 12 and magnitude 7, f = 5/10 = 0.5
		// and count = floor(9 * 0.5) = 4. Values of f above 0.95 snap to 1, because floor(9 *
		// 0.95) lights only 8 segments.
		if (minPower <= mag) {
			mag -= minPower;
			f = Mathf.Clamp01(mag / (t.PowerMax - minPower));
			if (f > 0.95f) f = 1f;
		}
		int count = Mathf.FloorToInt(_parts.Length * f);
		float medmintransition = f / 0.5f;
		float maxmedtransition = (f - 0.5f) / 0.5f;
		// f 0.25 lands halfway between MinColor and MedColor; f 0.75 lands halfway between
		// MedColor and MaxColor.
		Color color = (f < 0.5f) ? Color.Lerp(MinColor,MedColor,medmintransition) : Color.Lerp(MedColor,MaxColor,maxmedtransition);
		Color highlight = (f < 0.5f) ? Color.Lerp(MinColorHighlight,MedColorHighlight,medmintransition) : Color.Lerp(MedColorHighlight,MaxColorHighlight,maxmedtransition);
		// With HighlightAfterPart 1 and count 5, T = 4/8 = 0.5, giving a speed halfway between
		// slow and fast. In the else branch, -1 matches no segment and not the arrowhead.
		if(HighlightAfterPart < count) {
			float T = (float)(count - HighlightAfterPart) / (float)(_parts.Length - HighlightAfterPart);
			float speed = Mathf.Lerp(HighlightSpeedSlow,HighlightSpeedFast,T);
			// speed is in steps per second: each time _dragTimer passes 1, the highlight moves one
			// place.
			_dragTimer += speed*Time.deltaTime;
			if(1f < _dragTimer) {
				int c = _dragCurrent + 1;
				_dragCurrent = c % (count + 1);//assure it reaches the end and restarts.
				_dragTimer = 0f; //set to 0f instead of overshooting with -=1f
			}
		} else {
			_dragCurrent = -1;
			_dragTimer = 0f;
		}
		Transform t2 = null;
		float widthDelta = (PartWidthMax - PartWidthMin)*0.5f;
		float lengthDelta = (PartLengthMax - PartLengthMin)*0.5f;
		for(int i = 0; i < _parts.Length; ++i) {
			if(i < count) {
				_parts[i].gameObject.SetActive(true);
				// With PartWidthMin 0.5 and PartWidthMax 1, segment 0 is 0.25 wide and segment 8
				// is 0.25 + 0.25 * 8/9 ≈ 0.47. Length grows the same way.
				float f2 = (float)i / (float)_parts.Length;
				float width = PartWidthMin*0.5f + widthDelta*f2;
				float length = PartLengthMin*0.5f + lengthDelta*f2;
				float length2 = length*0.5f;
				// start steps half a length to the segment's center, then the other half plus
				// PartGap after it.
				start += direction*length2;
				t2 = _parts[i].transform;
				t2.localPosition = new Vector3(start.x,0f,start.y);
				t2.localRotation = partRot;
				t2.localScale = new Vector3(width,length,width);
				// _dragCurrent ranges from 0 to count, with count meaning the arrowhead. The
				// segment behind the highlight gets half the extra scale (1.1 for 1.2) and a
				// half-blended color.
				if(i == _dragCurrent) {
					t2.localScale *= HighlightScale;
					_parts[i].material.color = highlight;
				} else if(i == _dragCurrent - 1) {
					t2.localScale *= 1f + (HighlightScale-1f)*0.5f;
					_parts[i].material.color = Color.Lerp(color,highlight,0.5f);
				} else {
					_parts[i].material.color = color;
				}
				start += direction*(length2 + PartGap);
			} else {
				_parts[i].gameObject.SetActive(false);
			}
		}
		// f is re-derived from the lit count so the arrowhead grows in the same nine steps. All
		// nine lit with the default limits gives width 1 and length 0.75.
		f = (float)count / (float)_parts.Length;
		float arrowWidth = (ArrowWidthMin + ((ArrowWidthMax-ArrowWidthMin)*f)) * 0.5f;
		float arrowLength = (ArrowLengthMin + ((ArrowLengthMax-ArrowLengthMin)*f)) * 0.5f;
		start += direction*(arrowLength*0.5f);
		t2 = Arrow.transform;
		t2.localPosition = new Vector3(start.x,0.01f,start.y);
		t2.localRotation = arrowRot;
		t2.localScale = new Vector3(arrowWidth,arrowLength,arrowWidth);
		if(count == _dragCurrent) {
			Arrow.material.color = highlight;
		} else {
			Arrow.material.color = color;
		}
		// The sound plays only when the lit count changes, so a steady force stays silent.
		if(count != _previousPartCount) {
			//play SFX
			if (OptionsPanel.EnableSFX)
				DDAudio.PlayEffect(PlinkSFX,Vector3.zero,1f,count * 0.5f,0f,false);
			_previousPartCount = count;
		}

	}
	private void _Hide() {
		Arrow.gameObject.SetActive(false);
		for(int i = 0; i < _parts.Length; ++i) {
			_parts[i].gameObject.SetActive(false);
		}
	}
	#endregion
}
