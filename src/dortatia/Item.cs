/*
 * Holds one board piece's type, special and cell, and drives its animation. setSpecial queues a
 * new special and makeSpecial a cell to fly to. prepareCrush then either turns the item into that
 * special or plays a crush that despawns it to the pool. Falls are queued with addMovePoint and
 * played as one DOTween sequence by playMovePoints. getEstimateDelay reports how long the current
 * sequence still runs. initWithData resets a reused pooled item.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;

namespace dortatia
{
    // A piece of the board (the pooled item prefab). State changes at once, pictures follow after
    // the delay (ms). Items are children of Board's item layer: board points are localPosition.
    public class Item : MonoBehaviour
    {
        /// <summary>
        /// The order matters: each value is its sprite index, isFruit tests the range RED to
        /// ORANGE, and LevelLoader maps "RGBYPOE" to values 1 to 7.
        /// </summary>
        public enum Type { NONE, RED, GREEN, BLUE, YELLOW, PURPLE, ORANGE, BEE }
        public enum Special { NONE, STRIPED_H, STRIPED_V, WRAPPED, CROSSWISE, SQUARED, COLORED_BOMB, BOMB }

        public Type type;
        public int r, c;
        public SpriteRenderer spriteRenderer;
        // Pictures: sprites by Type; specialSprites by Special (used when set, else the type's).
        public Sprite[] sprites, specialSprites;

        /// <summary>
        /// special is the current one; newSpecial waits for prepareCrush to apply it.
        /// </summary>
        Special special, newSpecial;
        int newSpecialDelay;
        /// <summary>
        /// outSide means no flight, so the crush happens in place.
        /// </summary>
        Board.Vector2Board specialPos = Board.Vector2Board.outSide;
        List<Vector2> movePoints = new List<Vector2>();
        List<int> movePasses = new List<int>();
        Sequence anim;
        /// <summary>
        /// Time.time at which the running sequence ends; 0 when none runs.
        /// </summary>
        float animEnd;
        //
        const float CELL_SIZE = 1.16f, CELL_TIME = 0.1f, FLY_TIME = 0.15f, CRUSH_TIME = 0.2f;

        void Awake()
        {
            if (spriteRenderer == null)
                spriteRenderer = GetComponent<SpriteRenderer>();
        }

        public void initWithData(LevelLoader.ItemData data)
        {
            // Clears everything left from a previous use of this pooled object: sequence, tweens,
            // pending picture coroutines, queued specials and moves.
            stopAnim();
            transform.DOKill();
            StopAllCoroutines();
            type = data.type;
            special = data.special;
            // cancelSpecial leaves special alone, so the data's special set just above stays.
            cancelSpecial();
            movePoints.Clear();
            movePasses.Clear();
            transform.localScale = Vector3.one;
            if (spriteRenderer) spriteRenderer.sortingOrder = 0;
            updatePicture();
        }

        public void setPosition(int r, int c)
        {
            this.r = r; this.c = c;
        }

        public Type getType() { return type; }
        public Special getSpecial() { return special; }
        public bool isSpecial() { return special != Special.NONE; }
        public bool isFruit() { return type >= Type.RED && type <= Type.ORANGE; }
        public bool canMove() { return type != Type.NONE; }
        public bool canMatch() { return isFruit(); }
        public bool canMatchNeighbour() { return type == Type.BEE; }

        public void setSpecial(Special special, int delay = 0)
        {
            newSpecial = special;
            newSpecialDelay = delay;
        }

        public void makeSpecial(Board.Vector2Board pos)
        {
            specialPos = pos;
        }

        public void cancelSpecial()
        {
            newSpecial = Special.NONE;
            specialPos = Board.Vector2Board.outSide;
        }

        // Returns the ms until the crush is done (delay included), or -1 when the item stays
        // because it becomes the match's new special.
        public int prepareCrush(int delay)
        {
            // A queued special wins: the item stays, its special is set now, and the picture
            // changes after the later of the two delays. With delay 100 and newSpecialDelay 300,
            // it shows at 300 ms.
            if (newSpecial != Special.NONE)
            {
                special = newSpecial;
                showLater(Mathf.Max(delay, newSpecialDelay));
                cancelSpecial();
                return -1;
            }
            // The target is counted at once, not when the crush ends.
            if (TargetManager.Instance) TargetManager.Instance.collectItem(type);
            stopAnim();
            float time = CRUSH_TIME;
            anim = DOTween.Sequence();
            anim.AppendInterval(delay * 0.001f);
            // With a flight, delay 200 gives 200 + (0.15 + 0.2) * 1000 = 550 ms; without one, 400
            // ms.
            if (specialPos != Board.Vector2Board.outSide)
            {
                anim.Append(transform.DOLocalMove(Board.transformBoardPoint(specialPos.r, specialPos.c), FLY_TIME));
                time += FLY_TIME;
            }
            anim.Append(transform.DOScale(0f, CRUSH_TIME));
            anim.AppendCallback(() =>
            {
                anim = null;
                // The item returns to the pool from the sequence's last step, so the caller does
                // not despawn it.
                PoolBoss.Despawn(transform);
            });
            int ms = delay + (int)(time * 1000f);
            // animEnd lets getEstimateDelay report the milliseconds still left.
            animEnd = Time.time + ms * 0.001f;
            return ms;
        }

        /// <summary>
        /// Type and special change at once; only the sprite waits for the delay.
        /// </summary>
        public void change(Type type, Special special, int delay)
        {
            this.type = type;
            this.special = special;
            showLater(delay);
        }

        public int getEstimateDelay()
        {
            // Clamped at 0, so a finished or absent sequence reports no delay.
            return Mathf.Max(0, (int)((animEnd - Time.time) * 1000f));
        }

        public void addMovePoint(Vector2 point, int pass)
        {
            movePoints.Add(point);
            movePasses.Add(pass);
        }

        // Plays the queued fall: a point of pass n starts no sooner than (n - 1) cell times, so
        // the passes of Board's gravity loop show in order. Returns its seconds.
        public float playMovePoints()
        {
            if (movePoints.Count == 0)
                return 0f;
            stopAnim();
            anim = DOTween.Sequence();
            float time = 0f;
            Vector2 from = transform.localPosition;
            for (int i = 0; i < movePoints.Count; i++)
            {
                // Pass 3 starts no sooner than 0.2 s. If earlier segments already run past that,
                // no wait is added.
                float start = (movePasses[i] - 1) * CELL_TIME;
                if (start > time)
                {
                    anim.AppendInterval(start - time);
                    time = start;
                }
                // Each segment takes one cell time per cell of distance, and at least one. A
                // 2.32-unit drop is 2 cells, so 0.2 s.
                float d = CELL_TIME * Mathf.Max(1f, (movePoints[i] - from).magnitude / CELL_SIZE);
                anim.Append(transform.DOLocalMove(movePoints[i], d));
                time += d;
                from = movePoints[i];
            }
            // The queue is emptied so the next fall starts fresh.
            movePoints.Clear();
            movePasses.Clear();
            animEnd = Time.time + time;
            return time;
        }

        void stopAnim()
        {
            if (anim != null) anim.Kill();
            anim = null;
            animEnd = 0f;
        }

        void showLater(int delay)
        {
            // An inactive object cannot run a coroutine, so its picture is set at once instead.
            if (delay <= 0 || !gameObject.activeInHierarchy)
                updatePicture();
            else
                StartCoroutine(pictureAfter(delay));
        }

        IEnumerator pictureAfter(int delay)
        {
            yield return new WaitForSeconds(delay * 0.001f);
            updatePicture();
        }

        void updatePicture()
        {
            if (spriteRenderer == null) return;
            // A missing special sprite falls back to the type's sprite. An out-of-range type
            // leaves the sprite as it was.
            if (isSpecial() && specialSprites != null && (int)special < specialSprites.Length && specialSprites[(int)special] != null)
                spriteRenderer.sprite = specialSprites[(int)special];
            else if (sprites != null && (int)type < sprites.Length)
                spriteRenderer.sprite = sprites[(int)type];
        }
    }
}
