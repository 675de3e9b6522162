/*
 * Sets up one level button on the map from its position among its siblings. HandleUi counts the
 * level number from the end of the parent's child list and reads the open level from GameManager.
 * It then derives, in this order, the level type, the status and button sprite, the star image and
 * the avatar. The order matters because GetSprite reads Type and Status, and HandleAvatar reads
 * Status. Clicking stores the level's number, stars and type in GameManager and spawns a pooled
 * target popup on the canvas.
 */
using System.Collections.Generic;
using DarkTonic.PoolBoss;
using DG.Tweening;
using Rainbow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using dortatia;

public class LevelUiManager : MonoBehaviour
{
	public int Level;
	public int Star;
	public LevelType Type;
	public LevelStatus Status;

	public GameObject Button;
	public List<RawImage> StarImages = new List<RawImage>();

	public TextMeshProUGUI LevelTextMeshPro;

	public List<Sprite> ChocolateSprites = new List<Sprite>();
	public List<Sprite> FightingSprites = new List<Sprite>();
	public List<Sprite> IceCreamSprites = new List<Sprite>();
	public List<Sprite> OrderSprites = new List<Sprite>();

	public GameObject Avatar;
	public RawImage ProfileImage;

    private int mOpenLevel;

	private void Start ()
	{
		HandleUi();
	}
	
	public void HandleUi ()
	{
        // Levels count from the last sibling: with 10 children, the child at index 0 is level 10
        // and the child at index 9 is level 1.
        Level = transform.parent.childCount - transform.GetSiblingIndex();

		mOpenLevel = GameManager.Instance.OpenLevel;
		LevelTextMeshPro.SetText(Level.ToString());

		Type = LoadType();

		HandleStatus();
		HandleStar();
		HandleAvatar();
	}

	private LevelType LoadType ()
	{
		// LevelTypes is indexed from zero and levels from 1, so level 3 reads entry 2; any level
		// past the end of the list gets None.
		if (Level <= GameManager.Instance.LevelTypes.Count)
		{
			return GameManager.Instance.LevelTypes[Level - 1];
		}

		return LevelType.None;
	}

	private void HandleStatus ()
	{
		// With mOpenLevel 4, level 5 is Active, levels 6 and up are Lock and levels 1 to 4 are
		// Complete.
		if (mOpenLevel + 1 < Level)
		{
			Status = LevelStatus.Lock;
			Button.GetComponent<Button>().interactable = false;
		}
		else if (mOpenLevel + 1 == Level)
		{
			Status = LevelStatus.Active;
			Button.GetComponent<Button>().interactable = true;
		}
		else
		{
			Status = LevelStatus.Complete;
			Button.GetComponent<Button>().interactable = true;
		}

		// Picked only after Status is set, since GetSprite chooses the sprite by status.
		Button.GetComponent<Button>().image.sprite = GetSprite();
	}

	private void HandleStar ()
	{
		Star = GameManager.Instance.GetLevelStar(Level);

		foreach (var t in StarImages)
		{
			t.gameObject.SetActive(false);
		}

		// Only the image at index Star - 1 is shown, so each star count has its own image; 0 or
		// anything above 3 leaves all of them hidden.
		if (Star >= 1 && Star <= 3)
		{
			StarImages[Star - 1].gameObject.SetActive(true);
		}
	}

	private Sprite GetSprite ()
	{
		// Each sprite list is read by index as Active at 0, Complete at 1 and Lock at 2, so it
		// needs at least three entries; None falls back to the Order sprites.
		var list = new List<Sprite>();
		if (Type == LevelType.Chocolate)
		{
			list = ChocolateSprites;
		}
		else if (Type == LevelType.Fighting)
		{
			list = FightingSprites;
		}
		else if (Type == LevelType.IceCream)
		{
			list = IceCreamSprites;
		}
		else if (Type == LevelType.Order)
		{
			list = OrderSprites;
		}
		else if (Type == LevelType.None)
		{
			list = OrderSprites;
		}

		if (Status == LevelStatus.Active)
		{
			return list[0];
		}
		
		if (Status == LevelStatus.Complete)
		{
			return list[1];
		}

		if (Status == LevelStatus.Lock)
		{
			return list[2];
		}
		
		return null;
	}

	public void LevelButtonOnClick ()
	{
        SoundManager.Instance.playButtonClick();
        GameManager.Instance.SetPlayingLevelInfo(Level, Star, Type);

        var canvas = Utility.FindCanvas();
        // With no canvas nothing is spawned, though the level info above has already been stored.
        if (canvas)
        {
            var levelTargetPopupTransform = PoolBoss.Spawn("Level Target Popup", Vector3.zero, Quaternion.identity, canvas.transform);
            levelTargetPopupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
            levelTargetPopupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
            levelTargetPopupTransform.GetComponent<LevelTargetPopup>().Show();
        }
    }

	private void HandleAvatar ()
	{
		Avatar.transform.DOKill();
		// Resetting the scale to 1 stops a killed tween from leaving the avatar at an in-between
		// size.
		Avatar.transform.localScale = Vector3.one;
		if (FacebookWrapper.IsLoggedIn())
		{
			if (Status == LevelStatus.Active)
			{
				Avatar.SetActive(true);
				ProfileImage.texture = GameManager.Instance.FacebookProfilePicture;
				// A Yoyo loop of -1 pulses the avatar with no end. Calling HandleUi again first
				// kills the earlier tween (top of this method).
				Avatar.transform.DOScale(1.1f, 1).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				// When logged in and the level is not the active one, the avatar shows the first
				// friend whose OpenLevel equals this level; an OpenLevel of 0 never matches.
				var list = new List<Friend>();
			
				foreach (var friend in GameManager.Instance.MyFriends)
				{
					if (friend.OpenLevel > 0 && friend.OpenLevel == Level)
					{
						list.Add(friend);
					}
				}

				if (list.Count > 0)
				{
					Avatar.SetActive(true);
					ProfileImage.texture = list[0].FacebookProfilePicture;
					Avatar.transform.DOScale(1.1f, 1).SetLoops(-1, LoopType.Yoyo);
				}
			}
		}
		else
		{
			if (Status == LevelStatus.Active)
			{
				Avatar.SetActive(true);
				Avatar.transform.DOScale(1.1f, 1).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				Avatar.SetActive(false);
			}
		}
	}
}
