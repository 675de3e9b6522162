/*
 * Plays the mascot's one-shot cheer: it pops up from one unit below its place, holds for 1.5 s,
 * shrinks away and returns itself to the pool.
 */
using UnityEngine;
using DG.Tweening;
using DarkTonic.PoolBoss;

namespace dortatia
{
    // The mascot that cheers when the level's targets are done.
    public class MainCharacter : MonoBehaviour
    {
        public void appear()
        {
            Vector3 place = transform.localPosition;
            // Stops an earlier cheer so two sequences do not act on the transform at once.
            transform.DOKill();
            transform.localScale = Vector3.zero;
            transform.localPosition = place + Vector3.down;
            //
            Sequence s = DOTween.Sequence();
            s.Append(transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack))
             .Join(transform.DOLocalMove(place, 0.4f).SetEase(Ease.OutQuad))
             .AppendInterval(1.5f)
             .Append(transform.DOScale(0f, 0.3f).SetEase(Ease.InBack))
             .AppendCallback(() => PoolBoss.Despawn(transform));
        }
    }
}
