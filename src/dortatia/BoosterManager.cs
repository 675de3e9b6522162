/*
 * Holds the hammer's armed state. The button arms it, and doBooster, given a cell, disarms it,
 * marks that cell matched on the Board and records the booster's name.
 */
using UnityEngine;

namespace dortatia
{
    // The hammer booster: once selected, the next tap on the board crushes that cell.
    public class BoosterManager : MonoBehaviour
    {
        public static BoosterManager Instance = null;
        //
        private bool hammerActive;

        void Awake()
        {
            Instance = this;
        }

        public bool isActiveBooster()
        {
            return hammerActive;
        }

        public void doBooster(int r, int c)
        {
            if (!hammerActive)
            {
                return;
            }
            // Disarming first gives one crush per click; calls while unarmed do nothing.
            hammerActive = false;
            Board.Instance.markMatched(r, c);
            Board.Instance.usedBooster = "Hammer";
        }

        public void HammerButtonOnClick()
        {
            SoundManager.Instance.playButtonClick();
            hammerActive = true;
        }
    }
}
