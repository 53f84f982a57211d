using UnityEngine;

namespace ZenriRo
{
    /// <summary>
    /// Cooldown overlay on a DFGUI sprite: StartCountdown shows it full and empties its fill over the
    /// given time, then hides it.
    /// </summary>
    public class CooldownSpriteEvents : MonoBehaviour
    {
        public dfSprite cooldownSprite;

        private float _duration;
        private float _timeLeft;

        public void StartCountdown(float seconds)
        {
            _duration = seconds;
            _timeLeft = seconds;
            cooldownSprite.IsVisible = seconds > 0f;
            cooldownSprite.FillAmount = 1f;
        }

        void Update()
        {
            if (_timeLeft <= 0f)
            {
                return;
            }

            _timeLeft -= Time.deltaTime;
            if (_timeLeft <= 0f)
            {
                cooldownSprite.FillAmount = 0f;
                cooldownSprite.IsVisible = false;
                return;
            }
            cooldownSprite.FillAmount = _timeLeft / _duration;
        }
    }
}
