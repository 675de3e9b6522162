using System;
using System.Collections.Generic;
using System.IO;
using Firebase.Database;
using UnityEngine;

namespace Rainbow
{
	public class GameManager : Singleton<GameManager>
	{
		// The player's progress: the local file and the cloud copy hold this as JSON.
		[Serializable]
		public class PlayerData
		{
			public string SessionID;
			public int OpenLevel;
			public List<int> LevelStars = new List<int>();
		}

		// The one field of a level file read here.
		[Serializable]
		private class LevelFile
		{
			public string type;
		}

		public string ActiveSceneName;
		public string TargetSceneName;

		public int PlayingLevel;
		public int PlayingLevelStar;
		public LevelType PlayingLevelType;
		public List<LevelType> LevelTypes = new List<LevelType>();

		public DataSnapshot SnapShot;
		public Texture2D FacebookProfilePicture;
		public List<Friend> MyFriends = new List<Friend>();
		public string FacebookId;
		public string FacebookName;

		public int LifeCount;
		public float LifeTimer;
		public string LifeExitDateTime;

		private PlayerData mPlayerData = new PlayerData();
		private readonly List<PopupObject> mPopupObjects = new List<PopupObject>();

		public int OpenLevel
		{
			get
			{
				return mPlayerData.OpenLevel;
			}

			set
			{
				mPlayerData.OpenLevel = value;
			}
		}

		public string SessionID
		{
			get
			{
				return mPlayerData.SessionID;
			}
		}

		// Seconds left of unlimited lives, from the end time kept in PlayerPrefs, so it counts down
		// while the game is closed too.
		public float LifeUnlimitedTimeLeft
		{
			get
			{
				DateTime endTime;
				if (!DateTime.TryParse(PlayerPrefs.GetString(ResourcePrefab.PrefsLifeUnlimitedEndTime), out endTime))
				{
					return 0;
				}

				return Mathf.Max(0, (float) endTime.Subtract(Utility.Now()).TotalSeconds);
			}

			set
			{
				PlayerPrefs.SetString(ResourcePrefab.PrefsLifeUnlimitedEndTime, Utility.Now().AddSeconds(value).ToString("o"));
				PlayerPrefs.Save();
			}
		}

		private void Awake ()
		{
			if (File.Exists(LocalDataFile()))
			{
				mPlayerData = JsonUtility.FromJson<PlayerData>(File.ReadAllText(LocalDataFile()));
			}

			// Shipped levels are 1..N: the first missing file ends the list.
			for (var level = 1; ; level++)
			{
				var levelFile = Resources.Load<TextAsset>("Levels/" + level);
				if (levelFile == null)
				{
					break;
				}

				LevelTypes.Add((LevelType) Enum.Parse(typeof(LevelType), JsonUtility.FromJson<LevelFile>(levelFile.text).type));
			}

			// The same values LifeManager reloads, so a quit before it ran saves them unchanged.
			LifeCount = PlayerPrefs.GetInt(ResourcePrefab.PrefsLifeCount, 5);
			LifeTimer = PlayerPrefs.GetFloat(ResourcePrefab.PrefsLifeTimer);
			LifeExitDateTime = PlayerPrefs.GetString(ResourcePrefab.PrefsExitDateTime, new DateTime().ToString());
		}

		public string LocalDataFile ()
		{
			return Application.persistentDataPath + "/player-data.json";
		}

		public void SetPlayingLevelInfo (int level, int star, LevelType type)
		{
			PlayingLevel = level;
			PlayingLevelStar = star;
			PlayingLevelType = type;
		}

		// 0 for a level with no stars yet.
		public int GetLevelStar (int level)
		{
			return (level >= 1 && level <= mPlayerData.LevelStars.Count) ? mPlayerData.LevelStars[level - 1] : 0;
		}

		// Records a won level (its best stars, and the levels cleared), writes the local file and,
		// when signed in, uploads it.
		public void SaveLevelResult (int level, int star)
		{
			OpenLevel = Math.Max(OpenLevel, level);
			while (mPlayerData.LevelStars.Count < level)
			{
				mPlayerData.LevelStars.Add(0);
			}

			mPlayerData.LevelStars[level - 1] = Math.Max(mPlayerData.LevelStars[level - 1], star);
			SaveLocalData();
			if (FacebookWrapper.IsLoggedIn())
			{
				StartCoroutine(FirebaseWrapper.SaveToDatabase());
			}
		}

		public string DatabaseSessionId ()
		{
			return (SnapShot == null || SnapShot.Value == null) ? null : JsonUtility.FromJson<PlayerData>(SnapShot.GetRawJsonValue()).SessionID;
		}

		public void LoadFromDatabase ()
		{
			mPlayerData = JsonUtility.FromJson<PlayerData>(SnapShot.GetRawJsonValue());
			SaveLocalData();
		}

		private void SaveLocalData ()
		{
			// The session id is made once, when the file is first written.
			if (string.IsNullOrEmpty(mPlayerData.SessionID))
			{
				mPlayerData.SessionID = Guid.NewGuid().ToString();
			}

			File.WriteAllText(LocalDataFile(), JsonUtility.ToJson(mPlayerData));
		}

		private void OnApplicationPause (bool pause)
		{
			if (pause)
			{
				SaveLife();
			}
		}

		private void OnApplicationQuit ()
		{
			SaveLife();
		}

		private void SaveLife ()
		{
			PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, LifeCount);
			PlayerPrefs.SetFloat(ResourcePrefab.PrefsLifeTimer, LifeTimer);
			PlayerPrefs.SetString(ResourcePrefab.PrefsExitDateTime, LifeExitDateTime);
			PlayerPrefs.Save();
		}

		// The open popup of that type, or null. Popups gone with their scene are dropped first.
		public PopupObject GetPopupObject (PopupObjectType type)
		{
			mPopupObjects.RemoveAll(p => p.Popup == null);
			return mPopupObjects.Find(p => p.Type == type);
		}

		public void AddPopupObject (PopupObject popupObject)
		{
			RemovePopupObject(popupObject.Popup);
			mPopupObjects.Add(popupObject);
		}

		public void RemovePopupObject (Popup popup)
		{
			mPopupObjects.RemoveAll(p => p.Popup == popup);
		}
	}
}
