using System.Collections;
using UnityEngine;

namespace dortatia
{
    // A cell of the board (the tile prefab): its kind, the fill flag Board recomputes, a conveyor
    // port and the honey layer. A honey cell holds no item and takes none. Delays are in ms.
    public class Tile : MonoBehaviour
    {
        // Shown while the cell has honey (optional).
        public GameObject honeyObject;

        bool none, throwing, honey, fixedItem, fill, crushMarked;
        int port, crushDelay;

        public void initWithOptions(LevelLoader.TileData data)
        {
            none = data.none;
            throwing = data.throwing;
            honey = data.honey;
            port = data.port;
            fill = !none;
            fixedItem = crushMarked = false;
            showHoney();
        }

        public bool isNone() { return none; }
        public bool isThrowing() { return throwing; }
        public bool hasHoney() { return honey; }
        public bool isRandom() { return canMove(); }
        public void setFixedOption() { fixedItem = true; }
        public bool isFixed() { return fixedItem; }
        // Items can reach this cell from above (and it can take them).
        public bool canFill() { return fill && !none && !honey; }
        public void blockFill() { fill = false; }
        public void unblockFill() { fill = true; }
        public bool canFillCross() { return canFill() && !throwing; }
        public bool canMove() { return !none && !throwing && !honey; }
        public bool canMatch() { return canMove(); }
        public bool canCrush() { return !none && !throwing; }
        public int getPortCounter() { return port; }

        // Waits first: hits of the crush wave that made it must not break the new honey.
        public IEnumerator makeHoney(int delay)
        {
            yield return new WaitForSeconds(delay * 0.001f);
            honey = true;
            crushMarked = false;
            showHoney();
        }

        public void prepareCrush(int delay, bool direct = true)
        {
            if (honey && (!crushMarked || delay < crushDelay))
            {
                crushMarked = true;
                crushDelay = delay;
            }
        }

        // Breaks marked honey: state now, picture after its delay. Returns the delay or -1.
        public int scheduleCrush()
        {
            if (!crushMarked)
                return -1;
            crushMarked = false;
            honey = false;
            if (TargetManager.Instance) TargetManager.Instance.collectHoney();
            if (gameObject.activeInHierarchy)
                StartCoroutine(showHoneyAfter(crushDelay));
            else
                showHoney();
            return crushDelay;
        }

        IEnumerator showHoneyAfter(int delay)
        {
            yield return new WaitForSeconds(delay * 0.001f);
            showHoney();
        }

        void showHoney()
        {
            if (honeyObject) honeyObject.SetActive(honey);
        }
    }
}
