/*
 * Holds the music, sound and control-layout settings in static fields mirrored to PlayerPrefs.
 * Each setter updates its field, then writes and saves its key at once. SetupSavedOptions
 * overwrites all three fields from the stored keys.
 */
using UnityEngine;

namespace ZenriRo
{
    /// <summary>
    /// Player options, kept in PlayerPrefs. SetupSavedOptions reads them back at start.
    /// </summary>
    public static class GameOptions
    {
        /// <summary>
        /// Each key stores one option as an int, with the bools stored as 1 or 0.
        /// </summary>
        private const string _musicKey = "Options_music";
        private const string _soundKey = "Options_sound";
        private const string _controlsKey = "Options_controls";

        // The HUD loads GameUI/HUD_1 or GameUI/HUD_2.
        public const int controlsOptionsCount = 2;

        /// <summary>
        /// Before SetupSavedOptions runs, music and sound read as on and controls as 0. These match
        /// the defaults passed to GetInt for missing keys, so a first run looks the same either
        /// way.
        /// </summary>
        private static bool _musicEnable = true;
        private static bool _soundEnable = true;
        private static int _controlsOptionIndex;

        public static void SetupSavedOptions()
        {
            _musicEnable = PlayerPrefs.GetInt(_musicKey, 1) != 0;
            _soundEnable = PlayerPrefs.GetInt(_soundKey, 1) != 0;
            _controlsOptionIndex = PlayerPrefs.GetInt(_controlsKey, 0);
        }

        public static bool musicEnable
        {
            get { return _musicEnable; }
            set
            {
                _musicEnable = value;
                PlayerPrefs.SetInt(_musicKey, value ? 1 : 0);
                // Save flushes PlayerPrefs right away, so the change persists even if the app
                // stops soon after.
                PlayerPrefs.Save();
            }
        }

        public static bool soundEnable
        {
            get { return _soundEnable; }
            set
            {
                _soundEnable = value;
                PlayerPrefs.SetInt(_soundKey, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        public static int controlsOptionIndex
        {
            get { return _controlsOptionIndex; }
            set
            {
                _controlsOptionIndex = value;
                PlayerPrefs.SetInt(_controlsKey, value);
                PlayerPrefs.Save();
            }
        }
    }
}
