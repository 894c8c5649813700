/*
 * Rolls placeholder cards past the middle until an opponent is found. Awake makes ten hidden
 * copies of the empty card. When Update's timer runs out, TweenCard drops the current card from
 * above the container, through the center and out the bottom, then moves to the next of the ten
 * slots. The first drop comes after 0.75 s and later ones every 0.1875 s. FoundEnemy places the
 * profile card in the slot just used, so when the cycle reaches it again the card stops at the
 * center and StartMatch runs 1.5 s later.
 */
using UnityEngine;

using JaldaFen;

using System.Collections.Generic;

public class VSRolladex : MonoBehaviour {

	private const float TWEEN_TIME = 0.75f;

	public RectTransform container;
	public RectTransform emptyCardPrefab;
	public EnemyProfileCard enemyProfileCard;

	private float _tweenTimer = TWEEN_TIME;

	private List<RectTransform> _emptyCards;

	private bool _foundEnemy;
	private int _currentIndex = 0;
	private int _foundIndex = 0;

	private void Awake () {
		_emptyCards = new List<RectTransform>(10);

		for(int i = 0; i < 10; i++) {
			_emptyCards.Add(Instantiate(emptyCardPrefab));
			_emptyCards[i].SetParent(emptyCardPrefab.parent, false);
			_emptyCards[i].gameObject.SetActive(false);
			_emptyCards[i].GetComponent<RolladexAlpha>().SetAlpha(0.0f);
		}
	}

	public void FoundEnemy (PlayerProfile.PlayerProfileData enemyData) {

		if(enemyData.name.Length > 0) {
			enemyProfileCard.profileText.text = enemyData.name;
		}

		if(enemyData.profileSprite != null) {
			enemyProfileCard.profileImage.sprite = enemyData.profileSprite;
		}

		enemyProfileCard.rollAlpha.SetAlpha(0.0f);

		_foundEnemy = true;

		// The slot dropped most recently becomes the enemy's. For example, with _currentIndex 0 it
		// is slot 9. The card then lands after the other nine slots pass.
		_foundIndex = _currentIndex - 1;
		if(_foundIndex < 0) {
			_foundIndex = 9;
		}

		_emptyCards[_foundIndex] = enemyProfileCard.GetComponent<RectTransform>();
	}

	private void Update () {
		if(_tweenTimer > 0.0f) {
			_tweenTimer -= Time.deltaTime;

			if(_tweenTimer <= 0.0f) {

				// When the enemy card lands, the timer is not re-armed, which ends the loop.
				if(!_foundEnemy || _currentIndex != _foundIndex) {
					_tweenTimer = TWEEN_TIME * 0.25f;
				}

				TweenCard();
			}
		}
	}

	private void TweenCard () {

		// Parks the card just above the top edge, half the container height plus half the card
		// height above the center.
		_emptyCards[_currentIndex].anchoredPosition = new Vector2(0.0f, container.sizeDelta.y * 0.5f + _emptyCards[_currentIndex].sizeDelta.y * 0.5f);

		Vector2 down = new Vector2(0.0f, -container.sizeDelta.y * 0.5f - _emptyCards[_currentIndex].sizeDelta.y * 0.5f);
		if(!_foundEnemy || _currentIndex != _foundIndex) {
			DDTween.TweenPosition( _emptyCards[_currentIndex], DDTween.EaseType.Linear, TWEEN_TIME * 0.5f, Vector2.zero, true, 0.0f, false, -1.0f, false );
			DDTween.TweenPosition( _emptyCards[_currentIndex], DDTween.EaseType.Linear, TWEEN_TIME * 0.5f, down, false, TWEEN_TIME * 0.5f );
			_currentIndex++;
			if(_currentIndex >= 10) {
				_currentIndex = 0;
			}
		} else {
			DDTween.TweenPosition( _emptyCards[_currentIndex], DDTween.EaseType.EaseInBack, TWEEN_TIME * 0.5f, Vector2.zero, true, 0.0f, false, -1.0f, false );

			Invoke("StartMatch", 1.5f);
		}
	}

	private void StartMatch () {
		Game.Instance.CurrentMatch.vsUI.HideScreen();
		Game.Instance.CurrentMatch.SetMatchState(Match.MatchState.MatchStarted);
	}
}
