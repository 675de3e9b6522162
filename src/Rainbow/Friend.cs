using UnityEngine;

namespace Rainbow
{
	public class Friend
	{
		public string FacebookId;
		public string Name;
		// 0 until read from the database.
		public int OpenLevel;
		public Texture2D FacebookProfilePicture;
	}
}
