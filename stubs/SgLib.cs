// Stand-in for SgLib, the sound library the game came with: it keeps the real on/off state, and
// the sound device is a printed line.
using System;
using UnityEngine;

namespace SgLib
{
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance;

        private bool _muted, _musicOff;

        private void Awake()
        {
            Instance = this;
        }

        public bool IsMuted() => _muted;

        public bool IsMusicOff() => _musicOff;

        public void ToggleMute() => _muted = !_muted;

        public void ToggleMusic() => _musicOff = !_musicOff;
    }

    public static class Utilities
    {
        public static void PlayGameMusic() => Console.WriteLine("sound device: game music");

        public static void ButtonClickSound() => Console.WriteLine("sound device: button click");
    }
}
