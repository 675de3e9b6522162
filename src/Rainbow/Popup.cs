/*
 * Show activates the popup, records it in GameManager and scales it from 0 to 1. Hide scales it
 * back to 0 and despawns it when that finishes, while DestroyPopup despawns it at once. Despawn
 * drops the popup from the list before returning it to the PoolBoss pool.
 */
using DarkTonic.PoolBoss;
using DG.Tweening;
using UnityEngine;
using dortatia;

namespace Rainbow
{
	public class PopupObject
	{
		public PopupObjectType Type;
		public Popup Popup;
	}

	// A pooled popup: it is in GameManager's popup list from Show until it is despawned.
	public class Popup : MonoBehaviour
	{
		public PopupObjectType Type;

		public virtual void Show ()
		{
			gameObject.SetActive(true);
			GameManager.Instance.AddPopupObject(new PopupObject { Type = Type, Popup = this });

			// Killing any running tween first keeps a Hide still in progress from reaching its
			// OnComplete and despawning the popup just shown.
			transform.DOKill();
			transform.localScale = Vector3.zero;
			transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack);
		}

		public virtual void Hide ()
		{
			transform.DOKill();
			transform.DOScale(0f, 0.2f).SetEase(Ease.InBack).OnComplete(Despawn);
		}

		public void DestroyPopup ()
		{
			transform.DOKill();
			Despawn();
		}

		public virtual void CloseButtonOnClick ()
		{
			SoundManager.Instance.playButtonClick();
			Hide();
		}

		private void Despawn ()
		{
			GameManager.Instance.RemovePopupObject(this);
			PoolBoss.Despawn(transform);
		}
	}
}
