/*
 * Popups of the Gameplay scene. The out-of-moves and win popups stop the board and lead back to
 * Main Scene. The message popups hide themselves after showTime seconds. Each subclass sets its
 * Type in Awake.
 */
using System.Collections;
using Rainbow;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace dortatia
{
    // The Gameplay scene's popups.
    public class OutOfMovePopup : Popup
    {
        /// <summary>
        /// Only the add-moves button sets this, so Hide can tell a continue from a quit. Show
        /// clears it on each new showing.
        /// </summary>
        private bool addingMoves;

        private void Awake()
        {
            Type = PopupObjectType.OutOfMovePopup;
        }

        public override void Show()
        {
            addingMoves = false;
            base.Show();
            // The board is stopped on every showing, including one that ends with extra moves.
            Board.Instance.gameOver();
        }

        public void AddMovesButtonOnClick()
        {
            SoundManager.Instance.playButtonClick();
            addingMoves = true;
            // Hide runs with addingMoves already true, so the override skips the scene load before
            // the 5 moves are added.
            Hide();
            Board.Instance.addMoreMove(5);
        }

        // Closing it any other way (Popup.CloseButtonOnClick: click sound, Hide) leaves the level.
        public override void Hide()
        {
            base.Hide();
            if (!addingMoves)
            {
                SceneManager.LoadScene("Main Scene");
            }
        }
    }

    public class WinPopup : Popup
    {
        private void Awake()
        {
            Type = PopupObjectType.WinPopup;
        }

        public override void Show()
        {
            base.Show();
            Board.Instance.gameOver();
            // The result is saved as the popup appears, so it is stored whether or not Continue is
            // pressed.
            GameManager.Instance.SaveLevelResult(GameManager.Instance.PlayingLevel, Board.Instance.currentStar);
        }

        public void ContinueButtonOnClick()
        {
            SoundManager.Instance.playButtonClick();
            SceneManager.LoadScene("Main Scene");
        }
    }

    // A message that closes itself after a moment.
    public class MessagePopup : Popup
    {
        public float showTime = 1.8f;

        public override void Show()
        {
            // A pooled popup's old timer must not close this showing.
            StopAllCoroutines();
            base.Show();
            // Hide runs showTime seconds after Show; with the default, that is 1.8 s.
            StartCoroutine(hideLater());
        }

        private IEnumerator hideLater()
        {
            yield return new WaitForSeconds(showTime);
            Hide();
        }
    }

    public class TargetMessagePopup : MessagePopup
    {
        private void Awake()
        {
            Type = PopupObjectType.TargetMessagePopup;
        }
    }

    public class WinMessagePopup : MessagePopup
    {
        private void Awake()
        {
            Type = PopupObjectType.WinMessagePopup;
        }
    }

    public class NoMatchesPopup : MessagePopup
    {
        private void Awake()
        {
            Type = PopupObjectType.NoMatchesPopup;
        }
    }
}
