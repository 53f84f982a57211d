/*
 * Popup that animates loot gains. SetValues fixes the XP bar range and the increment for each
 * step, then starts a coroutine. At fixed intervals the coroutine counts up the XP and sc labels
 * and moves the bar, then sets the exact totals. Reaching the bar maximum plays a level-up display
 * with particles and sound, once per run. Hiding stops the animation.
 */
using UnityEngine;
using System.Collections;

namespace ZenriRo {
	public class LootPopupWindow : PopupWindow {
		public dfLabel xpValLabel;
		public dfLabel scValLabel;
		public dfProgressBar xpProgressBar;
		public dfLabel levelUpLabel;
		public ParticleSystem[] levelUpFxs;
		public string levelUpSound;

		public float animationTime = 1f;

		private float _currentXP;
		private float _currentXPAddition;
		private float _currentSC;
		private float _targetXP;
		private float _additionXP;
		private YieldInstruction _interval;
		private bool _isLevelUpAnimPlay;
		private float _stepsAmount = 1f;
		private float _targetSC = 1f;
		private float _xpStep = 1f;
		private float _scStep = 1f;
		private float _animInterval = 0.05f;

		protected override void Start () {
			base.Start ();
			levelUpLabel.IsVisible = false;
		}

		public void SetValues(int xpBarStart, int xpBarEnd, int xpCurrent, int xpAddition, int scAddition){
			// Example: animationTime 1 and interval 0.05 give 20 steps, so an XP addition of 200
			// adds 10 per step.
			_stepsAmount = animationTime / _animInterval;
			_currentXP = xpCurrent;
			_targetXP = xpCurrent + xpAddition;
			_currentXPAddition = 0;
			_currentSC = 0;
			_isLevelUpAnimPlay = false;
			_additionXP = xpAddition;
			_targetSC = scAddition;
			_xpStep = xpAddition / _stepsAmount;
			_scStep = scAddition / _stepsAmount;

			xpProgressBar.MinValue = xpBarStart;
			xpProgressBar.MaxValue = xpBarEnd;
			xpProgressBar.Value = xpCurrent;

			_interval = new WaitForSeconds(_animInterval);
			StartCoroutine("StartAnim");
		}

		IEnumerator StartAnim(){
			while (_stepsAmount > 0f) {
				_currentXP += _xpStep;
				_currentXPAddition += _xpStep;
				_currentSC += _scStep;

				xpValLabel.Text = "+" + (int)_currentXPAddition;
				ShowLevelProgress(_currentXP);
				scValLabel.Text = "+" + (int)_currentSC;

				_stepsAmount--;
				yield return _interval;
			}
			// After the steps, one more frame passes, then the exact totals replace the sums built
			// from float increments.
			yield return null;
			ShowFinalValues ();
		}

		void ShowLevelProgress(float value){
			float progress = value;
			// Past the maximum the bar shows half the overflow, so max 1000 and value 1100 give
			// 50.
			if (value >= xpProgressBar.MaxValue) {
				progress = (value - xpProgressBar.MaxValue) / 2f;
				ShowLevelUp();
			}
			xpProgressBar.Value = progress;
		}

		void ShowLevelUp(){
			// This flag stops the particles and sound from replaying on later steps; SetValues
			// clears it for the next run.
			if (_isLevelUpAnimPlay) {
				return;
			}
			levelUpLabel.IsVisible = true;
			foreach (ParticleSystem fx in levelUpFxs) {
				fx.Play();
			}
			SoundManager.PlaySFX(levelUpSound, false, 0f, float.MaxValue, float.MaxValue, default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
			_isLevelUpAnimPlay = true;
		}

		void ShowFinalValues(){
			xpValLabel.Text = "+" + (int)_additionXP;
			ShowLevelProgress(_targetXP);
			scValLabel.Text = "+" + (int)_targetSC;
		}

		public override void Hide(){
			// Stops the count-up so it no longer writes to the labels after the window hides.
			StopAllCoroutines ();
			base.Hide ();
		}
	}
}
