/*
 * Plays pooled effect prefabs by name through PoolBoss. Each public method returns a coroutine
 * that waits the delay in milliseconds, spawns the effect under this object, moves it if it flies,
 * and despawns it when its time is up. Blasts last BLAST_TIME. Flying effects take their time from
 * the matching class's getEstimateTime, so the move and the despawn end together.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using DarkTonic.PoolBoss;

namespace dortatia
{
    // Spawns the pooled special effects after their delay (ms) and despawns them when done.
    public class EffectManager : MonoBehaviour
    {
        public static EffectManager Instance = null;
        //
        private const float BLAST_TIME = 0.5f;

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// These return the iterator without starting it; nothing plays until a caller passes it to
        /// StartCoroutine.
        /// </summary>
        public IEnumerator showStripedHorz(int delay, Vector2 pos)
        {
            return show("Striped Horz Effect", delay, pos, pos, BLAST_TIME);
        }

        public IEnumerator showStripedVert(int delay, Vector2 pos)
        {
            return show("Striped Vert Effect", delay, pos, pos, BLAST_TIME);
        }

        public IEnumerator showWrappedExplosion(int delay, Vector2 pos)
        {
            return show("Wrapped Explosion Effect", delay, pos, pos, BLAST_TIME);
        }

        public IEnumerator showCrossWiseExplosion(int delay, Vector2 pos)
        {
            return show("CrossWise Explosion Effect", delay, pos, pos, BLAST_TIME);
        }

        public IEnumerator showRocket(int delay, Vector2 from, Vector2 to, Item.Type type)
        {
            return show("Rocket", delay, from, to, Rocket.getEstimateTime(from, to));
        }

        public IEnumerator showSpecialColor(int delay, Vector2 from, Vector2 to, Item.Type type)
        {
            return show("Special Color", delay, from, to, SpecialColor.getEstimateTime(from, to));
        }

        public IEnumerator showLightningBolt(int delay, Vector2 from, Vector2 to)
        {
            return show("Lightning Bolt", delay, from, to, LightningBolt.getEstimateTime(from, to));
        }

        // A flying effect (from != to) moves over its whole time; a blast stays where it is.
        private IEnumerator show(string name, int delay, Vector2 from, Vector2 to, float time)
        {
            if (delay > 0)
            {
                // A delay of 250 waits 0.25 s; zero or a negative delay spawns at once.
                yield return new WaitForSeconds(delay * 0.001f);
            }
            Transform effect = PoolBoss.Spawn(name, from, Quaternion.identity, transform);
            if (effect == null)
            {
                // A failed spawn ends the coroutine with nothing to clean up.
                yield break;
            }
            if (from != to)
            {
                effect.DOMove(to, time);
            }
            yield return new WaitForSeconds(time);
            // An effect already despawned or disabled during the wait is left alone, so it is not
            // despawned twice.
            if (effect != null && effect.gameObject.activeSelf)
            {
                // Any tween still on the effect is stopped before it goes back to the pool.
                effect.DOKill();
                PoolBoss.Despawn(effect);
            }
        }
    }
}
