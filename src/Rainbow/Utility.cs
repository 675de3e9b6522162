/*
 * Static helpers: the clock, life rules read from GameManager, and lookups of scene objects by
 * exact name.
 */
using System;
using UnityEngine;

namespace Rainbow
{
	public static class Utility
	{
		public static DateTime Now ()
		{
			return DateTime.Now;
		}

		// Seconds to recover one life.
		public static float LifeRecoveryTime ()
		{
			// 1800 seconds, so one life comes back every 30 minutes.
			return 1800;
		}

		public static bool IsLifeUnlimited ()
		{
			return GameManager.Instance.LifeUnlimitedTimeLeft > 0;
		}

		public static GameObject FindCanvas ()
		{
			return GameObject.Find("Canvas");
		}

		public static GameObject FindGameUI ()
		{
			return GameObject.Find("Game UI");
		}

		public static GameObject FindMapSceneManager ()
		{
			// GameObject.Find returns null when no active object has this name, so callers test
			// the result.
			return GameObject.Find("Map Scene Manager");
		}
	}
}
