using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using dortatia;

namespace Rainbow
{
	// The chosen level of the map, with its stars; Play opens it through the loading scene.
	public class LevelTargetPopup : Popup
	{
		public TextMeshProUGUI LevelText;
		// One image per star count, as on the map: only the one at index Star-1 shows.
		public List<RawImage> StarImages = new List<RawImage>();

		private void Awake ()
		{
			Type = PopupObjectType.LevelTargetPopup;
		}

		public override void Show ()
		{
			base.Show();
			LevelText.SetText("Level " + GameManager.Instance.PlayingLevel);
			for (var i = 0; i < StarImages.Count; i++)
			{
				StarImages[i].gameObject.SetActive(i == GameManager.Instance.PlayingLevelStar - 1);
			}
		}

		public void PlayButtonOnClick ()
		{
			SoundManager.Instance.playButtonClick();
			GameManager.Instance.TargetSceneName = "Gameplay";
			SceneManager.LoadScene("Loading Scene");
		}
	}

	public class AskForLifePopup : Popup
	{
		private void Awake ()
		{
			Type = PopupObjectType.AskForLifePopup;
		}
	}

	public class ConnectingFacebookPopup : Popup
	{
		private void Awake ()
		{
			Type = PopupObjectType.ConnectingFacebookPopup;
		}
	}

	public class ConnectSuccessPopup : Popup
	{
		private void Awake ()
		{
			Type = PopupObjectType.ConnectSuccessPopup;
		}
	}

	public class ConnectionFailedPopup : Popup
	{
		private void Awake ()
		{
			Type = PopupObjectType.ConnectionFailedPopup;
		}
	}

	// The cloud copy and this device's progress differ: the player keeps one, then the load chain
	// goes on (LoadFriendFirebaseSnapshot closes this popup).
	public class FirebaseSnapshotUiWarningPopup : Popup
	{
		private bool mChosen;

		private void Awake ()
		{
			Type = PopupObjectType.FirebaseSnapshotUiWarningPopup;
		}

		public override void Show ()
		{
			mChosen = false;
			base.Show();
		}

		public void KeepCloudButtonOnClick ()
		{
			if (!mChosen)
			{
				GameManager.Instance.LoadFromDatabase();
				var mapSceneManager = Utility.FindMapSceneManager();
				if (mapSceneManager)
				{
					mapSceneManager.GetComponent<MapSceneManager>().HandleLevelUi();
				}

				Continue();
			}
		}

		public void KeepDeviceButtonOnClick ()
		{
			if (!mChosen)
			{
				LoadManager.Instance.StartCoroutine(FirebaseWrapper.SaveToDatabase());
				Continue();
			}
		}

		private void Continue ()
		{
			mChosen = true;
			SoundManager.Instance.playButtonClick();
			LoadManager.Instance.StartCoroutine(LoadManager.Instance.LoadFriendFirebaseSnapshot());
		}
	}
}
