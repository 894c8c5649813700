/*
 * Animates one property of a UI element, transform, renderer or text from its current value toward
 * a target, following an AnimationCurve loaded for the chosen ease type. Each static Tween call
 * adds a new DDTweenBehaviour component to the target's GameObject and calls one of its p-prefixed
 * methods. That method stores the target, and SetupTween then captures the starting value and
 * schedules the finish with Invoke. Every frame, Update advances a normalized progress value,
 * evaluates the curve and interpolates from the captured start to the target. End snaps the
 * property to the target and removes the component, while Loop swaps start and target so the tween
 * plays back and forth. A synced mode derives progress from global time instead of a schedule, so
 * separate looping tweens stay in step.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JaldaFen {

public static partial class DDTween {

	private partial class DDTweenBehaviour : MonoBehaviour {

		[HideInInspector] private TweenType _tweenType;

		/// <summary>
		/// Easing curve taken from the TweenCurve asset. While it is null, Update does nothing, so
		/// a missing asset leaves the property untouched until a scheduled End snaps it to the
		/// target.
		/// </summary>
		private AnimationCurve _curve;
		/// <summary>
		/// Cleared by End, by Stop and by the _loopTime countdown. Loop reads it to decide whether
		/// the next scheduled call is another Loop or End.
		/// </summary>
		private bool _looping;
		/// <summary>
		/// Flipped by every Loop call, so it is true during odd-numbered legs, the ones running
		/// from the first target back to the first start.
		/// </summary>
		private bool _looped;
		/// <summary>
		/// Remaining seconds of looping. Only positive values count down, so the default of -1
		/// keeps looping until the tween is stopped or ended.
		/// </summary>
		private float _loopTime = -1;
		/// <summary>
		/// Period in seconds for synced mode, set equal to _time when syncTime is requested. Zero
		/// means progress is accumulated from frame deltas instead.
		/// </summary>
		private float _syncTime;
		/// <summary>
		/// Set once the one-time parity alignment in Update has run, so the alignment never
		/// repeats.
		/// </summary>
		private bool _fixedLoop;

		/// <summary>
		/// Applied twice. A true value activates the GameObject at setup, and End sets the object's
		/// active state to this value, so false hides the object once the tween finishes.
		/// </summary>
		private bool _setActive;

		/// <summary>
		/// Duration of one leg in seconds; progress is elapsed time divided by it.
		/// </summary>
		private float _time;
		/// <summary>
		/// Seconds still to wait before interpolating. Update counts it down, so the public delay
		/// property reports the remainder, not the original value.
		/// </summary>
		private float _delay;
		/// <summary>
		/// Normalized progress along the curve: 0 at the start of a leg, reaching 1 after _time
		/// seconds.
		/// </summary>
		private float _currentTime;
		
		/// <summary>
		/// Only the references matching the chosen overload are set; the rest stay null.
		/// SetOriginals, Update and End choose their branch by testing which are non-null, with
		/// _rectTransform checked before _transform.
		/// </summary>
		private RectTransform _rectTransform;
		private Image _image;
		private Text _text;
		private TextMeshProUGUI _proText;
		private Transform _transform;
		private Renderer _renderer;
		private SpriteRenderer _spriteRenderer;

		/// <summary>
		/// Font size pair used by Size tweens on Text or TextMeshProUGUI. It is kept as a float and
		/// rounded each time it is written.
		/// </summary>
		private float _targetSizeText;
		private Quaternion _targetRotation;
		private float _originalSizeText;
		private Quaternion _originalRotation;
		/// <summary>
		/// Start and target pairs for every kind of tween sit side by side. Only those matching
		/// _tweenType are read, but Loop swaps all of them.
		/// </summary>
		private Vector2 _originalPosition2D, _targetPosition2D, _originalScale2D, _targetScale2D, _originalSize2D, _targetSize2D;
		private Vector3 _originalPosition, _targetPosition, _originalScale, _targetScale;
		private Color _originalColor, _targetColor;


		/// <summary>
		/// Selects which property SetOriginals, Update and End touch. None is the field's value
		/// before setup, and with it all three do nothing.
		/// </summary>
		public enum TweenType {
			None,
			Position,
			Color,
			Scale,
			Size,
			Rotation
		}

		/// <summary>
		/// Read-only views of the tween's state; delay and currentTime change while the tween runs.
		/// </summary>
		public TweenType tweenType { get { return _tweenType; } }
		public float time { get { return _time; } }
		public float delay { get { return _delay; } }
		public float currentTime { get { return _currentTime; } }
		public bool looped { get { return _looped; } }
		public bool looping { get { return _looping; } }

		/// <summary>
		/// Shared setup for tweens driven through a RectTransform: records the options, loads the
		/// ease curve, optionally activates the object, captures the starting value and schedules
		/// the finish. The caller must store the target and any Image, Text or TextMeshProUGUI
		/// reference first, because SetOriginals reads them.
		/// </summary>
		private void SetupTween (RectTransform setRectTransform, TweenType tweenType, EaseType easeType, float setTime, bool setActive, float setDelay, bool setLooping, float loopTime, bool syncTime) {
			_tweenType = tweenType;
			_looping = setLooping;
			_loopTime = loopTime;
			_rectTransform = setRectTransform;
			_setActive = setActive;
			_time = setTime;
			_delay = setDelay;
			// The asset path is built from the enum member's name, so EaseOut loads
			// Curves/Tweens/EaseOut. Renaming an EaseType member therefore requires renaming the
			// matching asset.
			TweenCurve tweenCurve = Resources.Load<TweenCurve> ("Curves/Tweens/" + easeType.ToString ());
			if (tweenCurve == null) {
				Debug.LogError ("Curve not found: Curves/Tweens/" + easeType.ToString ());
			} else {
				_curve = tweenCurve.curve;
			}
			// Only activates. A false setActive does not deactivate here; it takes effect in End.
			if (_setActive) { _rectTransform.gameObject.SetActive (_setActive); }
			SetOriginals ();
			// Synced tweens schedule nothing here: Update drives their legs from global time and
			// no End is ever scheduled, so they run until stopped or destroyed. Unsynced tweens
			// fire Loop or End once the delay plus one leg has elapsed, and a looping tween with
			// no curve falls through to End.
			if (syncTime) {
				_syncTime = _time;
			} else if (_looping && _curve != null) {
				Invoke ("Loop", _time + _delay);
			} else {
				Invoke ("End", _time + _delay);
			}
			DDTween.EndTweens (setRectTransform, this);
		}

		/// <summary>
		/// Same steps as the RectTransform overload, used for world-space transforms and for
		/// renderer colors.
		/// </summary>
		private void SetupTween (Transform setTransform, TweenType tweenType, EaseType easeType, float setTime, bool setActive, float setDelay, bool setLooping, float loopTime, bool syncTime) {
			_tweenType = tweenType;
			_looping = setLooping;
			_loopTime = loopTime;
			_transform = setTransform;
			_setActive = setActive;
			_time = setTime;
			_delay = setDelay;
			TweenCurve tweenCurve = Resources.Load<TweenCurve> ("Curves/Tweens/" + easeType.ToString ());
			if (tweenCurve == null) {
				Debug.LogError ("Curve not found: Curves/Tweens/" + easeType.ToString ());
			} else {
				_curve = tweenCurve.curve;
			}
			if (_setActive) { _transform.gameObject.SetActive (_setActive); }
			SetOriginals ();
			if (syncTime) {
				_syncTime = _time;
			} else if (_looping && _curve != null) {
				Invoke ("Loop", _time + _delay);
			} else {
				Invoke ("End", _time + _delay);
			}
			DDTween.EndTweens (setTransform, this);
		}

		/// <summary>
		/// Captures the current value of the tweened property as the start of the leg. It runs at
		/// setup and again when a delay expires, so a value changed during the delay, for example
		/// by another tween, becomes the real start.
		/// </summary>
		private void SetOriginals () {
			switch (_tweenType) {
			case TweenType.Position:
				// RectTransforms are tweened by anchoredPosition, plain transforms by world
				// position.
				if (_rectTransform != null) {
					_originalPosition2D = _rectTransform.anchoredPosition;
				} else if (_transform != null) {
					_originalPosition = _transform.position;
				}
				break;
			case TweenType.Color:
				// A SpriteRenderer takes precedence over a Renderer. For UI, the Image is checked
				// first, then Text, then TextMeshProUGUI.
				if (_renderer != null || _spriteRenderer != null) {
					_originalColor = (_spriteRenderer == null) ? _renderer.material.color : _spriteRenderer.color;
				} else {
					_originalColor = (_image == null) ? ((_text == null) ? _proText.color : _text.color) : _image.color;
				}
				break;
			case TweenType.Scale:
				if (_rectTransform != null) {
					// Only x and y are captured for UI scale; Update always writes z as 1.
					_originalScale2D = _rectTransform.localScale;
				} else if (_transform != null) {
					_originalScale = _transform.localScale;
				}
				break;
			case TweenType.Size:
				// A text font size takes precedence over the rect's sizeDelta. Size has no branch
				// for a plain Transform.
				if (_text != null) {
					_originalSizeText = _text.fontSize;
				} else if (_proText != null) {
					_originalSizeText = _proText.fontSize;
				} else {
					_originalSize2D = _rectTransform.sizeDelta;
				}
				break;
			case TweenType.Rotation:
				if (_rectTransform != null) {
					// Both kinds of transform use world rotation, not local rotation.
					_originalRotation = _rectTransform.rotation;
				} else if (_transform != null) {
					_originalRotation = _transform.rotation;
				}
				break;
			}
		}


		// MARK: - Position
		public DDTweenBehaviour pTweenPosition (RectTransform element, EaseType easeType, float time, Vector2 position, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// Each p-method stores its target and component references before calling SetupTween,
			// then returns this.
			_targetPosition2D = position;
			SetupTween (element, TweenType.Position, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenPosition (Transform transform, EaseType easeType, float time, Vector3 position, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_targetPosition = position;
			SetupTween (transform, TweenType.Position, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}


		// MARK: - Color
		public DDTweenBehaviour pTweenColor (Image image, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// The Image's RectTransform selects the UI branch in Update. _image must be set before
			// setup so that SetOriginals reads the image's color.
			_image = image;
			_targetColor = color;
			SetupTween (_image.GetComponent<RectTransform> (), TweenType.Color, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenColor (Text text, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_text = text;
			_targetColor = color;
			SetupTween (_text.GetComponent<RectTransform> (), TweenType.Color, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenColor (TextMeshProUGUI text, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_proText = text;
			_targetColor = color;
			SetupTween (_proText.GetComponent<RectTransform> (), TweenType.Color, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		/// <summary>
		/// Renderer.transform has the static type Transform, so this call goes through the
		/// Transform overload even when the object has a RectTransform. That places color updates
		/// in the renderer branch.
		/// </summary>
		public DDTweenBehaviour pTweenColor (Renderer renderer, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_renderer = renderer;
			_targetColor = color;
			SetupTween (renderer.transform, TweenType.Color, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenColor (SpriteRenderer spriteRenderer, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_spriteRenderer = spriteRenderer;
			_targetColor = color;
			SetupTween (spriteRenderer.transform, TweenType.Color, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}


		
		// MARK: - Scale
		public DDTweenBehaviour pTweenScale (RectTransform element, EaseType easeType, float time, float scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// A single number becomes a uniform x and y scale, so 1.5 gives (1.5, 1.5).
			pTweenScale (element, easeType, time, new Vector2 (scale, scale), setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenScale (RectTransform element, EaseType easeType, float time, Vector2 scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_targetScale2D = scale;
			SetupTween (element, TweenType.Scale, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenScale (Transform transform, EaseType easeType, float time, float scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// A single number becomes a uniform scale on all three axes.
			pTweenScale (transform, easeType, time, new Vector3 (scale, scale, scale), setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenScale (Transform transform, EaseType easeType, float time, Vector3 scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_targetScale = scale;
			SetupTween (transform, TweenType.Scale, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}


		
		// MARK: - Size
		public DDTweenBehaviour pTweenSize (RectTransform element, EaseType easeType, float time, float size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// A single size becomes a square sizeDelta, so 100 gives 100 by 100.
			pTweenSize (element, easeType, time, new Vector2 (size, size), setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenSize (RectTransform element, EaseType easeType, float time, Vector2 size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_targetSize2D = size;
			SetupTween (element, TweenType.Size, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenSize (Text text, EaseType easeType, float time, float size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// Setting _text makes SetOriginals, Update and End use the font size, so the rect
			// itself is not resized.
			_targetSizeText = size;
			_text = text;
			SetupTween (text.rectTransform, TweenType.Size, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenSize (TextMeshProUGUI text, EaseType easeType, float time, float size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_targetSizeText = size;
			_proText = text;
			SetupTween (text.rectTransform, TweenType.Size, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}


		
		// MARK: - Rotation
		public DDTweenBehaviour pTweenRotation (RectTransform element, EaseType easeType, float time, Quaternion rotation, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			// Both rotation overloads interpolate world rotation.
			_targetRotation = rotation;
			SetupTween (element, TweenType.Rotation, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}

		public DDTweenBehaviour pTweenRotation (Transform transform, EaseType easeType, float time, Quaternion rotation, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
			_targetRotation = rotation;
			SetupTween (transform, TweenType.Rotation, easeType, time, setActive, delay, looping, loopTime, syncTime);
			return this;
		}


		
		// MARK: - Update	
		private void Update () {
			if (_curve != null) {
				// The loop limit counts down during the delay too, so it is measured from setup,
				// not from when motion starts.
				if (_loopTime > 0.0f) {
					_loopTime -= Time.deltaTime;
					if (_loopTime <= 0.0f) {
						_looping = false;
					}
				}
				if (_delay <= 0.0f) {
					if (_syncTime > 0.0f) {
						if (_looping && !_fixedLoop) {
							// On the first synced frame, an odd number of whole periods elapsed on
							// IxvoFen.time means the tween should be on its return leg, so the
							// endpoints are swapped once. Example: IxvoFen.time 5.0 with _syncTime
							// 2 gives 2 periods, no swap; 7.0 gives 3, swap.
							int times = (int) Mathf.Floor (IxvoFen.time / _syncTime);
							if (times % 2 != 0) {
								Loop ();
							}
							_fixedLoop = true;
						}
						// When global time wraps past a period boundary, the new progress is
						// smaller than the last one, which starts the next leg. With _syncTime 2,
						// Time.time 5.9 gives 0.95 and 6.1 gives 0.05, so Loop swaps the endpoints
						// before 0.05 is applied.
						if (_looping && _currentTime > (Time.time % _syncTime) / _time) {
							Loop ();
						}
						// Because _syncTime equals _time, progress stays in [0, 1). Tweens with
						// the same duration share a phase no matter when they started.
						_currentTime = (Time.time % _syncTime) / _time;
					} else {
						_currentTime += Time.deltaTime / _time;
					}
					// Position, scale, size and rotation use unclamped interpolation, so a curve
					// value above 1 or below 0 overshoots; a value of 1.1 puts a position 10% of
					// the distance past the target. Colors use Color.Lerp, which clamps to the
					// endpoints.
					if (_rectTransform != null) {
						switch (_tweenType) {
						case TweenType.Position:
							_rectTransform.anchoredPosition = Vector2.LerpUnclamped (_originalPosition2D, _targetPosition2D, _curve.Evaluate (_currentTime));
							break;
						case TweenType.Color:
							if (_image == null) {
								if (_text != null) {
									_text.color = Color.Lerp (_originalColor, _targetColor, _curve.Evaluate (_currentTime));
								} else if (_proText != null) {
									_proText.color = Color.Lerp (_originalColor, _targetColor, _curve.Evaluate (_currentTime));
								}
							} else {
								_image.color = Color.Lerp (_originalColor, _targetColor, _curve.Evaluate (_currentTime));
							}
							break;
						case TweenType.Scale:
							Vector2 scale = Vector2.LerpUnclamped (_originalScale2D, _targetScale2D, _curve.Evaluate (_currentTime));
							// Scale z is pinned to 1 for UI elements.
							_rectTransform.localScale = new Vector3 (scale.x, scale.y, 1);
							break;
						case TweenType.Size:
							if (_text != null) {
								// Font sizes are rounded to whole numbers each frame. A tween from
								// 12 to 20 at curve value 0.3 gives 14.4, which is written as 14.
								_text.fontSize = Mathf.RoundToInt (Mathf.LerpUnclamped (_originalSizeText, _targetSizeText, _curve.Evaluate (_currentTime)));
							} else if (_proText != null ) {
								_proText.fontSize = Mathf.RoundToInt (Mathf.LerpUnclamped (_originalSizeText, _targetSizeText, _curve.Evaluate (_currentTime)));
							} else {
								Vector2 size = Vector2.LerpUnclamped (_originalSize2D, _targetSize2D, _curve.Evaluate (_currentTime));
								// The Vector3 is converted to sizeDelta's Vector2, dropping the 1.
								_rectTransform.sizeDelta = new Vector3 (size.x, size.y, 1);
							}
							break;
						case TweenType.Rotation:
							_rectTransform.rotation = Quaternion.LerpUnclamped (_originalRotation, _targetRotation, _curve.Evaluate (_currentTime));
							break;
						}
					} else if (_transform != null) {
						// The plain transform branch has no Size case.
						switch (_tweenType) {
						case TweenType.Position:
							_transform.position = Vector3.LerpUnclamped (_originalPosition, _targetPosition, _curve.Evaluate (_currentTime));
							break;
						case TweenType.Color:
							if (_spriteRenderer != null) {
								_spriteRenderer.color = Color.Lerp (_originalColor, _targetColor, _curve.Evaluate (_currentTime));
							} else if (_renderer != null) {
								_renderer.material.color = Color.Lerp (_originalColor, _targetColor, _curve.Evaluate (_currentTime));
							}
							break;
						case TweenType.Scale:
							_transform.localScale = Vector3.LerpUnclamped (_originalScale, _targetScale, _curve.Evaluate (_currentTime));
							break;
						case TweenType.Rotation:
							_transform.rotation = Quaternion.LerpUnclamped (_originalRotation, _targetRotation, _curve.Evaluate (_currentTime));
							break;
						}
					}
				} else {
					// On the frame the delay runs out, the start values are recaptured and
					// interpolation begins on the next frame. Progress does not advance while
					// waiting.
					_delay -= Time.deltaTime;
					if (_delay <= 0.0f) {
						SetOriginals ();
					}
				}
			}
		}

		/// <summary>
		/// Starts the next leg by swapping every start and target pair and resetting progress, so
		/// the new leg runs back to where the previous one began. Invoke calls it in unsynced mode,
		/// and Update calls it in synced mode.
		/// </summary>
		private void Loop () {
			_looped = !_looped;
			Vector2 positionTarget2D = _targetPosition2D;
			Color colorTarget = _targetColor;
			Vector2 scaleTarget2D = _targetScale2D;
			Vector2 sizeTarget2D = _targetSize2D;
			float sizeTextTarget = _targetSizeText;
			Quaternion rotationTarget = _targetRotation;
			Vector3 positionTarget = _targetPosition;
			Vector3 scaleTarget = _targetScale;
			_targetPosition2D = _originalPosition2D;
			_targetColor = _originalColor;
			_targetScale2D = _originalScale2D;
			_targetSize2D = _originalSize2D;
			_targetSizeText = _originalSizeText;
			_targetRotation = _originalRotation;
			_targetPosition = _originalPosition;
			_targetScale = _originalScale;
			_originalPosition2D = positionTarget2D;
			_originalColor = colorTarget;
			_originalScale2D = scaleTarget2D;
			_originalSize2D = sizeTarget2D;
			_originalSizeText = sizeTextTarget;
			_originalRotation = rotationTarget;
			_originalPosition = positionTarget;
			_originalScale = scaleTarget;
			_currentTime = 0.0f;
			// In unsynced mode each leg schedules the next one, or End once looping has been
			// turned off; synced mode relies on the wrap check in Update instead.
			if (_syncTime <= 0.0f) {
				// By the time this runs, Update has counted _delay down to zero or below, so later
				// legs are spaced by about _time.
				Invoke (_looping ? "Loop" : "End", _time + _delay);
			}
		}

		/// <summary>
		/// Finishes the tween: cancels any pending Loop, writes the exact target so frame timing
		/// leaves no gap, applies the setActive choice to the GameObject and removes this
		/// component. After a Loop swap the target is the current leg's destination, so a looping
		/// tween ended mid-way snaps to whichever end it was heading toward.
		/// </summary>
		public void End () {
			CancelInvoke ("Loop");
			_looping = false;
			if (_rectTransform != null) {
				switch (_tweenType) {
				case TweenType.Position:
					_rectTransform.anchoredPosition = _targetPosition2D;
					break;
				case TweenType.Color:
					if (_image == null) {
						if (_text != null) {
							_text.color = _targetColor;
						} else if (_proText != null) {
							_proText.color = _targetColor;
						}
					} else {
						_image.color = _targetColor;
					}
					break;
				case TweenType.Scale:
					_rectTransform.localScale = new Vector3 (_targetScale2D.x, _targetScale2D.y, 1);
					break;
				case TweenType.Size:
					if (_text != null) {
						_text.fontSize = Mathf.RoundToInt (_targetSizeText);
					} else if (_proText != null) {
						_proText.fontSize = Mathf.RoundToInt (_targetSizeText);
					} else {
						_rectTransform.sizeDelta = new Vector3 (_targetSize2D.x, _targetSize2D.y, 1);
					}
					break;
				case TweenType.Rotation:
					_rectTransform.rotation = _targetRotation;
					break;
				}
				// With setActive false, this hides the object after it reaches the target.
				_rectTransform.gameObject.SetActive (_setActive);
			} else if (_transform != null) {
				switch (_tweenType) {
				case TweenType.Position:
					_transform.position = _targetPosition;
					break;
				case TweenType.Color:
					if (_spriteRenderer != null) {
						_spriteRenderer.color = _targetColor;
					} else if (_renderer != null) {
						_renderer.material.color = _targetColor;	
					}
					break;
				case TweenType.Scale:
					_transform.localScale = _targetScale;
					break;
				case TweenType.Rotation:
					_transform.rotation = _targetRotation;
					break;
				}
				_transform.gameObject.SetActive (_setActive);
			}
			// Only this component is removed; the GameObject and any other tweens on it remain.
			Destroy (this);
		}

		/// <summary>
		/// Aborts without snapping: the property keeps its current interpolated value and the
		/// GameObject's active state is left as it is. Disabling stops further Update calls before
		/// Destroy takes effect.
		/// </summary>
		public void Stop () {
			CancelInvoke ("Loop");
			_looping = false;
			enabled = false;
			Destroy (this);
		}
	}

	/// <summary>
	/// Each call adds a separate component, so several tweens, even of the same type, can run on
	/// one object at once. The static methods return nothing, so the object's components are the
	/// only handle for checking or stopping them.
	/// </summary>
	public static void TweenPosition (RectTransform element, EaseType easeType, float time, Vector2 position, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		element.gameObject.AddComponent<DDTweenBehaviour> ().pTweenPosition (element, easeType, time, position, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenPosition (Transform transform, EaseType easeType, float time, Vector3 position, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		transform.gameObject.AddComponent<DDTweenBehaviour> ().pTweenPosition (transform, easeType, time, position, setActive, delay, looping, loopTime, syncTime);
	}


	
	// MARK: - Color
	public static void TweenColor (Image image, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		image.gameObject.AddComponent<DDTweenBehaviour> ().pTweenColor (image, easeType, time, color, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenColor (Text text, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		text.gameObject.AddComponent<DDTweenBehaviour> ().pTweenColor (text, easeType, time, color, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenColor (TextMeshProUGUI text, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		text.gameObject.AddComponent<DDTweenBehaviour> ().pTweenColor (text, easeType, time, color, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenColor (Renderer renderer, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		renderer.gameObject.AddComponent<DDTweenBehaviour> ().pTweenColor (renderer, easeType, time, color, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenColor (SpriteRenderer spriteRenderer, EaseType easeType, float time, Color color, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		spriteRenderer.gameObject.AddComponent<DDTweenBehaviour> ().pTweenColor (spriteRenderer, easeType, time, color, setActive, delay, looping, loopTime, syncTime);
	}


	
	// MARK: - Scale
	public static void TweenScale (RectTransform element, EaseType easeType, float time, float scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		element.gameObject.AddComponent<DDTweenBehaviour> ().pTweenScale (element, easeType, time, scale, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenScale (RectTransform element, EaseType easeType, float time, Vector2 scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		element.gameObject.AddComponent<DDTweenBehaviour> ().pTweenScale (element, easeType, time, scale, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenScale (Transform transform, EaseType easeType, float time, float scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		transform.gameObject.AddComponent<DDTweenBehaviour> ().pTweenScale (transform, easeType, time, scale, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenScale (Transform transform, EaseType easeType, float time, Vector3 scale, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		transform.gameObject.AddComponent<DDTweenBehaviour> ().pTweenScale (transform, easeType, time, scale, setActive, delay, looping, loopTime, syncTime);
	}


	
	// MARK: - Size
	public static void TweenSize (RectTransform element, EaseType easeType, float time, float size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		element.gameObject.AddComponent<DDTweenBehaviour> ().pTweenSize (element, easeType, time, size, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenSize (RectTransform element, EaseType easeType, float time, Vector2 size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		element.gameObject.AddComponent<DDTweenBehaviour> ().pTweenSize (element, easeType, time, size, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenSize (Text text, EaseType easeType, float time, float size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		text.gameObject.AddComponent<DDTweenBehaviour> ().pTweenSize (text, easeType, time, size, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenSize (TextMeshProUGUI text, EaseType easeType, float time, float size, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		text.gameObject.AddComponent<DDTweenBehaviour> ().pTweenSize (text, easeType, time, size, setActive, delay, looping, loopTime, syncTime);
	}


	// MARK: - Rotation
	public static void TweenRotation (RectTransform element, EaseType easeType, float time, Quaternion rotation, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		element.gameObject.AddComponent<DDTweenBehaviour> ().pTweenRotation (element, easeType, time, rotation, setActive, delay, looping, loopTime, syncTime);
	}

	public static void TweenRotation (Transform transform, EaseType easeType, float time, Quaternion rotation, bool setActive = true, float delay = 0.0f, bool looping = false, float loopTime = -1f, bool syncTime = false) {
		transform.gameObject.AddComponent<DDTweenBehaviour> ().pTweenRotation (transform, easeType, time, rotation, setActive, delay, looping, loopTime, syncTime);
	}


	// MARK: - Die
	public static bool HasActiveTweens (Component component) {
		// Any DDTweenBehaviour on the object counts, including ones still waiting out their delay.
		// A tween that ended this frame can still be found until Unity completes the destroy at
		// the end of the frame.
		return HasActiveTweens (component.gameObject);
	}

	public static bool HasActiveTweens (GameObject gameObject) {
		DDTweenBehaviour[] tweens = gameObject.GetComponents<DDTweenBehaviour> ();
		return tweens != null && tweens.Length > 0;
	}

	public static void StopTweens (Component component) {
		StopTweens (component.gameObject);
	}

	/// <summary>
	/// Calls Stop on each tween, leaving every property where it is.
	/// </summary>
	public static void StopTweens (GameObject gameObject) {
		DDTweenBehaviour[] tweens = gameObject.GetComponents<DDTweenBehaviour> ();
		if (tweens != null) {
			for (int j = 0; j < tweens.Length; j++) {
				tweens [j].Stop ();	
			}
		}
	}

	static private void EndTweens (Component component, DDTweenBehaviour compareTween) {
		EndTweens (component.gameObject, compareTween);
	}

	static private void EndTweens (GameObject gameObject, DDTweenBehaviour compareTween) {
		DDTweenBehaviour[] tweens = gameObject.GetComponents<DDTweenBehaviour> ();
		if (tweens != null) {
			for (int j = 0; j < tweens.Length; j++) {
				if (tweens [j] != compareTween && tweens [j].tweenType == compareTween.tweenType && tweens [j].time - tweens [j].currentTime > compareTween.delay) {
				}
			}
		}
	}

	public static void DestroyTweens (Component component) {
		DestroyTweens (component.gameObject);
	}

	/// <summary>
	/// Like StopTweens, but without Stop's Loop cancellation. Disabling each component first keeps
	/// its Update from running again before the destroy takes effect.
	/// </summary>
	public static void DestroyTweens (GameObject gameObject) {
		DDTweenBehaviour[] tweens = gameObject.GetComponents<DDTweenBehaviour> ();
		if (tweens != null) {
			for (int j = 0; j < tweens.Length; j++) {
				tweens [j].enabled = false;
				GameObject.Destroy (tweens [j]);
			}
		}
	}


	/// <summary>
	/// Each member name is also the file name of a TweenCurve asset under Curves/Tweens in
	/// Resources, and SetupTween logs an error when one is missing.
	/// </summary>
	public enum EaseType {
		Linear,
		EaseOut,
		EaseIn,
		EaseInOut,
		EaseInBack,
		EaseInTightBack,
		EaseInLargeBack,
		EaseOutBack,
		EaseInOutBack,
		EaseInBounce,
		EaseInSingleBounce,
		EaseOutBounce,
		EaseInSmallBounce,
		EaseInShudder
	}
}

}
