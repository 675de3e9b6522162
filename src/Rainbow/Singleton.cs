using UnityEngine;

namespace Rainbow
{
	// The one component of type T: the one in the scene, or a new object named after T; either way
	// it is kept across scenes.
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T mInstance;

		public static T Instance
		{
			get
			{
				if (mInstance == null)
				{
					mInstance = FindObjectOfType<T>();
					if (mInstance == null)
					{
						mInstance = new GameObject(typeof(T).Name).AddComponent<T>();
					}

					DontDestroyOnLoad(mInstance.gameObject);
				}

				return mInstance;
			}
		}
	}
}
