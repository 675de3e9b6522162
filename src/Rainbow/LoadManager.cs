/*
 * Runs login and data loading as a chain of events. Each handler records a LoadStatus and starts
 * the next step: Facebook login, player info, picture, app requests, friends, Firebase sign-in and
 * then the database snapshot. Start subscribes the handlers on EventManager, so events raised
 * before Start runs are not handled here. When the snapshot arrives, it is compared with the local
 * data file and session id. This decides whether local data is uploaded, remote data is loaded, or
 * a warning popup is shown; the first two go on to load each friend's data. Popups are placed on a
 * canvas chosen by the active scene name, and LoadSceneManager polls Status to know when to leave
 * the load screen.
 */
using System.Collections;
using System.IO;
using DarkTonic.PoolBoss;
using UnityEngine;
using UnityEngine.Events;

namespace Rainbow
{
    public class LoadManager : Singleton<LoadManager>
    {
		[SerializeField]
		private LoadStatus mStatus;

		public LoadStatus Status
		{
			get
			{
				return mStatus;
			}

			set
			{
				mStatus = value;
			}
		}

		protected LoadManager()
        {
        }

		private void Start ()
		{
			EventManager.Instance.StartListening("EventFacebookIsNotLoggedIn", OnEventFacebookIsNotLoggedIn);
			EventManager.Instance.StartListening("EventFacebookIsLoggedIn", OnEventFacebookIsLoggedIn);
			EventManager.Instance.StartListening("EventLoadFacebookInfoComplete", OnEventLoadFacebookInfoComplete);
			EventManager.Instance.StartListening("EventLoadFacebookProfileComplete", OnEventLoadFacebookProfileComplete);
			EventManager.Instance.StartListening("EventLoadFacebookAppRequestComplete", OnEventLoadFacebookAppRequestComplete);
			EventManager.Instance.StartListening("EventLoadFacebookFriendComplete", OnEventLoadFacebookFriendComplete);
			EventManager.Instance.StartListening("EventFirebaseIsLoggedIn", OnEventFirebaseIsLoggedIn);
			EventManager.Instance.StartListening("EventLoadFirebaseSnapshotComplete", OnEventLoadFirebaseSnapshotComplete);

			// The event name string must match the one used by whatever raises it, character for
			// character.
			EventManager.Instance.StartListening("EventFecebookLoginError", OnEventFacebookLoginError);
			EventManager.Instance.StartListening("EventFacebookIsLoggedOut", OnEventFacebookIsLoggedOut);
		}

		public void Init ()
		{

		}

		private void OnEventFacebookIsNotLoggedIn ()
		{
			mStatus = LoadStatus.FacebookIsNotLoggedIn;
		}

		private void OnEventFacebookIsLoggedIn ()
		{
			mStatus = LoadStatus.FacebookIsLoggedIn;

			// The load screen gets no connecting popup; its status text shows the progress
			// instead.
			if (GameManager.Instance.ActiveSceneName != "Load Scene")
			{
				ShowConnectingFacebookPopup();
			}

			FacebookWrapper.GetPlayerInfo();
		}

		private void OnEventLoadFacebookInfoComplete ()
		{
			mStatus = LoadStatus.LoadFacebookInfoComplete;
			FacebookWrapper.GetPlayerPicture();
		}

		private void OnEventLoadFacebookProfileComplete ()
		{
			mStatus = LoadStatus.LoadFacebookProfileComplete;
			FacebookWrapper.GetAppRequest(true);
		}

		private void OnEventLoadFacebookAppRequestComplete ()
		{
			mStatus = LoadStatus.LoadFacebookAppRequestComplete;
			FacebookWrapper.GetMyFriend();
		}

		private void OnEventLoadFacebookFriendComplete ()
		{
			mStatus = LoadStatus.LoadFacebookFriendComplete;
			FirebaseWrapper.SignInWithFacebookCredential();
		}

		private void OnEventFirebaseIsLoggedIn ()
		{
			mStatus = LoadStatus.FirebaseIsLoggedIn;
			StartCoroutine(FirebaseWrapper.LoadFromDatabase());
		}

		private void OnEventLoadFirebaseSnapshotComplete ()
		{
			mStatus = LoadStatus.LoadFirebaseSnapShotComplete;
			var loadFriendSnapshot = false;

			// No remote data: any local data file is uploaded, and friend loading goes ahead
			// either way.
			if (GameManager.Instance.SnapShot.Value == null)
			{
				if (File.Exists(GameManager.Instance.LocalDataFile()))
				{
					StartCoroutine(FirebaseWrapper.SaveToDatabase());
				}

				loadFriendSnapshot = true;
			}
			else
			{
				// Remote data but no local file: the remote data is loaded into GameManager and
				// the map's level buttons are rebuilt if a map scene manager is found.
				if (!File.Exists(GameManager.Instance.LocalDataFile()))
				{
					GameManager.Instance.LoadFromDatabase();
					if (Utility.FindMapSceneManager())
					{
						Utility.FindMapSceneManager().GetComponent<MapSceneManager>().HandleLevelUi();
					}

					loadFriendSnapshot = true;
				}
				else
				{
					// Both exist: a matching session id goes on to friends; otherwise the warning
					// popup is shown and friend loading is not started here.
					if (GameManager.Instance.DatabaseSessionId() == GameManager.Instance.SessionID)
					{
						loadFriendSnapshot = true;
					}
					else
					{
						mStatus = LoadStatus.ShowFirebaseSnapshotUiWarning;
						ShowFirebaseSnapshotUiWarningPopup();
					}
				}	
			}

			if (loadFriendSnapshot)
			{
				StartCoroutine(LoadFriendFirebaseSnapshot());
			}
		}

		public IEnumerator LoadFriendFirebaseSnapshot ()
		{
			// Friends are loaded one at a time, each coroutine finishing before the next starts.
			foreach (var t in GameManager.Instance.MyFriends)
			{
				yield return StartCoroutine(FirebaseWrapper.LoadFriendInfoFromDatabase(t.FacebookId));
			}

			// Both values are set in the same frame, so anything polling Status sees only
			// Complete.
			mStatus = LoadStatus.LoadFirebaseFriendSnapshotComplete;
			mStatus = LoadStatus.Complete;

			yield return new WaitForSeconds(1f);

			var connectingFacebookPopup = GameManager.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup);
			if (connectingFacebookPopup != null)
			{
				connectingFacebookPopup.Popup.Hide();
			}

            var firebaseSnapshotUiWarningPopup = GameManager.Instance.GetPopupObject(PopupObjectType.FirebaseSnapshotUiWarningPopup);
            if (firebaseSnapshotUiWarningPopup != null)
            {
                firebaseSnapshotUiWarningPopup.Popup.DestroyPopup();
            }

			// Away from the load screen, the success popup waits for the connecting popup to go.
			// On the load screen, the status becomes CompleteUiHandle one second later, which is
			// what LoadSceneManager waits for.
			if (GameManager.Instance.ActiveSceneName != "Load Scene")
			{
				StartCoroutine(StartShowConnectSuccessPopup());
			}
			else
			{
				yield return new WaitForSeconds(1f);
				mStatus = LoadStatus.CompleteUiHandle;
			}
		}

		private IEnumerator StartShowConnectSuccessPopup ()
		{
			// Checks at each end of frame until the connecting popup can no longer be found.
			while (GameManager.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup) != null)
			{
				yield return new WaitForEndOfFrame();
			}

			ShowConnectSuccessPopup();
		}

		private void ShowFirebaseSnapshotUiWarningPopup ()
		{
			var canvas = Utility.FindCanvas();
			if (canvas)
			{
				var firebaseSnapshotUiWarningPopupTransform = PoolBoss.Spawn("Firebase Snapshot Ui Warning Popup", Vector3.zero, Quaternion.identity, canvas.transform);
				firebaseSnapshotUiWarningPopupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
				firebaseSnapshotUiWarningPopupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
				firebaseSnapshotUiWarningPopupTransform.GetComponent<FirebaseSnapshotUiWarningPopup>().Show();
			}
		}

		private void ShowConnectingFacebookPopup ()
		{
			GameObject canvas = null;
			// Only the map, main and gameplay scenes get a canvas; in any other scene nothing is
			// spawned.
			if ((GameManager.Instance.ActiveSceneName == "Map Scene") || (GameManager.Instance.ActiveSceneName == "Main Scene"))
			{
				canvas = Utility.FindCanvas();
			}
			else if (GameManager.Instance.ActiveSceneName == "Gameplay")
			{
				canvas = Utility.FindGameUI();
			}

			if (canvas)
			{
				var connectingFacebookPopupTransform = PoolBoss.Spawn("Connecting Facebook Popup", Vector3.zero, Quaternion.identity, canvas.transform);
				connectingFacebookPopupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
				connectingFacebookPopupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
				connectingFacebookPopupTransform.GetComponent<ConnectingFacebookPopup>().Show();
			}
		}

		private void ShowConnectSuccessPopup ()
		{
			GameObject canvas = null;
            if ((GameManager.Instance.ActiveSceneName == "Map Scene") || (GameManager.Instance.ActiveSceneName == "Main Scene"))
            {
				canvas = Utility.FindCanvas();
            }
            else if (GameManager.Instance.ActiveSceneName == "Gameplay")
            {
				canvas = Utility.FindGameUI();
			}

			if (canvas)
			{
				var connectSuccessPopupTransform = PoolBoss.Spawn("Connect Success Popup", Vector3.zero, Quaternion.identity, canvas.transform);
				connectSuccessPopupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
				connectSuccessPopupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
				connectSuccessPopupTransform.GetComponent<ConnectSuccessPopup>().Show();
			}
		}

		public void OnEventFacebookLoginError()
		{
			if (GameManager.Instance.ActiveSceneName != "Load Scene")
			{
				StartCoroutine(ShowConnectionFailedPopup());
			}

            // Any login error logs out of Facebook. The status then becomes FacebookLogInError,
            // which also lets the load screen move on.
            FacebookWrapper.LogOut(null);
            mStatus = LoadStatus.FacebookLogInError;
		}

		private IEnumerator ShowConnectionFailedPopup()
		{
            var connectingFacebookPopup = GameManager.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup);
            if (connectingFacebookPopup != null)
            {
                connectingFacebookPopup.Popup.Hide();
            }

            // The failure popup appears only after the connecting popup is gone, plus half a
            // second.
            while (GameManager.Instance.GetPopupObject(PopupObjectType.ConnectingFacebookPopup) != null)
			{
				yield return new WaitForEndOfFrame();
			}

            yield return new WaitForSeconds(0.5f);

            GameObject canvas = null;
			if ((GameManager.Instance.ActiveSceneName == "Map Scene") || (GameManager.Instance.ActiveSceneName == "Main Scene"))
            {
                canvas = Utility.FindCanvas();
            }
            else if (GameManager.Instance.ActiveSceneName == "Gameplay")
            {
                canvas = Utility.FindGameUI();
            }

            if (canvas)
            {
                var connectionFailedPopupTransform = PoolBoss.Spawn("Connection Failed Popup", Vector3.zero, Quaternion.identity, canvas.transform);
                connectionFailedPopupTransform.GetComponent<RectTransform>().localScale = Vector3.one;
                connectionFailedPopupTransform.GetComponent<RectTransform>().localPosition = Vector3.zero;
				connectionFailedPopupTransform.GetComponent<ConnectionFailedPopup>().Show();
            }
		}

		private void OnEventFacebookIsLoggedOut ()
		{
			// A Facebook logout also signs out of Firebase and returns the status to not logged
			// in.
			FirebaseWrapper.SignOut();
            mStatus = LoadStatus.FacebookIsNotLoggedIn;
        }
    }
}
