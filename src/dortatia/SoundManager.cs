/*
 * Plays the game's sound effects through a single AudioSource that the first play call adds to
 * this object. Each public method passes its clip field by reference to play. play loads a missing
 * clip from Resources and writes it back into that field, so later calls reuse it. A positive
 * delay sends the clip through a coroutine that waits and then plays it as a one shot on the same
 * source.
 */
using System.Collections;
using Rainbow;
using UnityEngine;

namespace dortatia
{
    // The game's sound effects. A clip not set in the inspector is loaded from Resources/Sounds/<field name>.
    public class SoundManager : Singleton<SoundManager>
    {
        public AudioClip buttonClick;
        public AudioClip swipe;
        public AudioClip wrongMove;
        // comboSounds[i] plays for combo i; bigger combos play the last one.
        public AudioClip[] comboSounds = new AudioClip[5];
        public AudioClip striped;
        public AudioClip explosion;
        public AudioClip squareIdle;
        public AudioClip coloringCandyIdle;
        public AudioClip colorBombIdle;
        public AudioClip bonusTime;
        public AudioClip levelCompleted;
        public AudioClip levelFailed;
        public AudioClip nomatch;

        private AudioSource audioSource;

        public void playButtonClick() { play(ref buttonClick, "buttonClick"); }
        public void playSwipe() { play(ref swipe, "swipe"); }
        public void playWrongMove() { play(ref wrongMove, "wrongMove"); }
        public void playBonusTime() { play(ref bonusTime, "bonusTime"); }
        public void playLevelCompleted() { play(ref levelCompleted, "levelCompleted"); }
        public void playLevelFailed() { play(ref levelFailed, "levelFailed"); }
        public void playNomatch() { play(ref nomatch, "nomatch"); }

        public void playComboSound(int combo)
        {
            // Clamping also covers negative combos, which play comboSounds[0]. With 5 entries,
            // combo 7 gives i = 4, so an unset slot is loaded as "combo4".
            var i = Mathf.Clamp(combo, 0, comboSounds.Length - 1);
            play(ref comboSounds[i], "combo" + i);
        }

        // The delays are in seconds.
        public void playStriped(float delay) { play(ref striped, "striped", delay); }
        public void playExplosion(float delay) { play(ref explosion, "explosion", delay); }
        public void playSquareIdle(float delay) { play(ref squareIdle, "squareIdle", delay); }
        public void playColoringCandyIdle(float delay) { play(ref coloringCandyIdle, "coloringCandyIdle", delay); }
        public void playColorBombIdle(float delay) { play(ref colorBombIdle, "colorBombIdle", delay); }

        private void play(ref AudioClip clip, string name, float delay = 0)
        {
            if (clip == null)
            {
                // Through ref the loaded clip is stored in the field itself, so a name is looked
                // up once. A failed load leaves null and is tried again on the next call.
                clip = Resources.Load<AudioClip>("Sounds/" + name);
            }

            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            // A zero or negative delay plays at once.
            if (delay > 0)
            {
                StartCoroutine(playLater(clip, delay));
            }
            else
            {
                audioSource.PlayOneShot(clip);
            }
        }

        // One shot after the delay, so sounds due together all play.
        private IEnumerator playLater(AudioClip clip, float delay)
        {
            yield return new WaitForSeconds(delay);
            audioSource.PlayOneShot(clip);
        }
    }
}
