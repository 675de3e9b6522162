/*
 * Signs in to Firebase Auth with the current Facebook access token, then reads and writes player
 * JSON under a user's Facebook id. Each Task is awaited by a coroutine that yields one frame at a
 * time until IsCompleted and then acts on the result. The sign-in coroutine is started here on
 * LoadManager.Instance; the other coroutines are returned as IEnumerators that the caller starts,
 * as GameManager does for SaveToDatabase.
 */
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using Facebook.Unity;
using Firebase.Auth;
using Firebase.Database;
using UnityEngine;

namespace Rainbow
{
	// The database holds each player's progress (GameManager.PlayerData as JSON) at users/<FacebookId>.
	public static class FirebaseWrapper
	{
		private static DatabaseReference UserReference (string facebookId)
		{
			return FirebaseDatabase.DefaultInstance.RootReference.Child("users").Child(facebookId);
		}

		public static void SignInWithFacebookCredential ()
		{
			var token = AccessToken.CurrentAccessToken;
			// With no current token, null is passed to GetCredential.
			var credential = FacebookAuthProvider.GetCredential(token != null ? token.TokenString : null);
			LoadManager.Instance.StartCoroutine(WaitForSignIn(FirebaseAuth.DefaultInstance.SignInWithCredentialAsync(credential)));
		}

		private static IEnumerator WaitForSignIn (Task<FirebaseUser> task)
		{
			while (!task.IsCompleted)
			{
				yield return null;
			}

			// On a faulted task, the inner exception's message is logged and only the error event
			// fires; "EventFirebaseIsLoggedIn" is not fired.
			if (task.IsFaulted)
			{
				Debug.Log("Firebase: " + task.Exception.InnerException.Message);
				EventManager.Instance.TriggerEvent("EventFecebookLoginError");
				yield break;
			}

			EventManager.Instance.TriggerEvent("EventFirebaseIsLoggedIn");
		}

		public static IEnumerator LoadFromDatabase ()
		{
			var task = UserReference(GameManager.Instance.FacebookId).GetValueAsync();
			while (!task.IsCompleted)
			{
				yield return null;
			}

			// The snapshot is stored as it is; GameManager.DatabaseSessionId and
			// GameManager.LoadFromDatabase read it later.
			GameManager.Instance.SnapShot = task.Result;
			EventManager.Instance.TriggerEvent("EventLoadFirebaseSnapshotComplete");
		}

		public static IEnumerator SaveToDatabase ()
		{
			// Nothing is uploaded until a local file exists; when one does, its text is sent
			// unchanged as the raw JSON value.
			if (!File.Exists(GameManager.Instance.LocalDataFile()))
			{
				yield break;
			}

			var task = UserReference(GameManager.Instance.FacebookId).SetRawJsonValueAsync(File.ReadAllText(GameManager.Instance.LocalDataFile()));
			while (!task.IsCompleted)
			{
				yield return null;
			}
		}

		public static IEnumerator LoadFriendInfoFromDatabase (string facebookId)
		{
			var task = UserReference(facebookId).GetValueAsync();
			while (!task.IsCompleted)
			{
				yield return null;
			}

			// A friend with no saved data keeps OpenLevel at 0.
			if (!task.Result.Exists)
			{
				yield break;
			}

			var openLevel = JsonUtility.FromJson<GameManager.PlayerData>(task.Result.GetRawJsonValue()).OpenLevel;
			// Every entry with a matching id is updated, including duplicates.
			foreach (var friend in GameManager.Instance.MyFriends)
			{
				if (friend.FacebookId == facebookId)
				{
					friend.OpenLevel = openLevel;
				}
			}
		}

		public static void SignOut ()
		{
			FirebaseAuth.DefaultInstance.SignOut();
		}
	}
}
