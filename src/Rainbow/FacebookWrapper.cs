/*
 * Makes Facebook SDK calls and reports each result through EventManager events, storing what it
 * reads on GameManager.Instance: the id, name, profile picture and friend list. Init must run
 * first; its callback fires the logged-in or not-logged-in event. Each API callback first goes
 * through Failed, which on an error logs it, fires "EventFecebookLoginError" and makes the
 * callback return before storing anything or firing its completion event.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;

namespace Rainbow
{
	// Each call answers through the Graph stand-in a frame later and fires its event; a failed
	// call fires EventFecebookLoginError instead.
	public static class FacebookWrapper
	{
		public static void Init ()
		{
			// When Init completes, OnInitComplete checks FB.IsLoggedIn and fires one of two
			// events.
			FB.Init(OnInitComplete);
		}

		private static void OnInitComplete ()
		{
			EventManager.Instance.TriggerEvent(FB.IsLoggedIn ? "EventFacebookIsLoggedIn" : "EventFacebookIsNotLoggedIn");
		}

		public static bool IsLoggedIn ()
		{
			return FB.IsLoggedIn;
		}

		public static void GetPlayerInfo ()
		{
			FB.API("/me?fields=id,name", HttpMethod.GET, result =>
			{
				if (Failed(result))
				{
					return;
				}

				// With "as string", a value that is not a string is stored as null instead of
				// throwing.
				GameManager.Instance.FacebookId = result.ResultDictionary["id"] as string;
				GameManager.Instance.FacebookName = result.ResultDictionary["name"] as string;
				EventManager.Instance.TriggerEvent("EventLoadFacebookInfoComplete");
			});
		}

		public static void GetPlayerPicture ()
		{
			FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, result =>
			{
				if (Failed(result))
				{
					return;
				}

				GameManager.Instance.FacebookProfilePicture = result.Texture;
				EventManager.Instance.TriggerEvent("EventLoadFacebookProfileComplete");
			});
		}

		// The requests are only read: nothing uses them yet. triggerEvent = false reads them quietly.
		public static void GetAppRequest (bool triggerEvent)
		{
			FB.API("/me/apprequests", HttpMethod.GET, result =>
			{
				if (Failed(result))
				{
					return;
				}

				if (triggerEvent)
				{
					EventManager.Instance.TriggerEvent("EventLoadFacebookAppRequestComplete");
				}
			});
		}

		// The friend list replaces MyFriends once every friend's picture has arrived.
		public static void GetMyFriend ()
		{
			FB.API("/me/friends", HttpMethod.GET, result =>
			{
				if (Failed(result))
				{
					return;
				}

				var friends = new List<Friend>();
				foreach (var entry in (List<object>)result.ResultDictionary["data"])
				{
					var data = (IDictionary<string, object>)entry;
					// The id goes through Convert.ToString whatever its type; a missing "name" key
					// leaves Name null.
					friends.Add(new Friend { FacebookId = Convert.ToString(data["id"]), Name = data.TryGetValue("name", out var name) ? name as string : null });
				}

				// waiting counts the pictures still to arrive. Each successful picture decrements
				// it, and the callback that brings it to 0 stores the list: with three friends it
				// goes 3, 2, 1, 0, and then FriendsLoaded runs.
				var waiting = friends.Count;
				// failed is shared by all the picture callbacks. After the first failure, the
				// later callbacks return without calling Failed again or counting down, so the
				// error event fires once from these calls and FriendsLoaded never runs.
				var failed = false;
				foreach (var friend in friends)
				{
					FB.API("/" + friend.FacebookId + "/picture?type=square&height=128&width=128", HttpMethod.GET, picture =>
					{
						if (failed || Failed(picture))
						{
							failed = true;
							return;
						}

						friend.FacebookProfilePicture = picture.Texture;
						if (--waiting == 0)
						{
							FriendsLoaded(friends);
						}
					});
				}

				// With no friends no picture calls are made, so waiting is already 0 and the empty
				// list is stored right away.
				if (waiting == 0)
				{
					FriendsLoaded(friends);
				}
			});
		}

		private static void FriendsLoaded (List<Friend> friends)
		{
			GameManager.Instance.MyFriends = friends;
			EventManager.Instance.TriggerEvent("EventLoadFacebookFriendComplete");
		}

		private static bool Failed (IResult result)
		{
			if (string.IsNullOrEmpty(result.Error))
			{
				return false;
			}

			UnityEngine.Debug.Log("Facebook: " + result.Error);
			EventManager.Instance.TriggerEvent("EventFecebookLoginError");
			return true;
		}

		public static void LogOut (Action callback)
		{
			FB.LogOut();
			// The logged-out event and then the callback both run at once, inside this call.
			EventManager.Instance.TriggerEvent("EventFacebookIsLoggedOut");
			callback?.Invoke();
		}
	}
}
