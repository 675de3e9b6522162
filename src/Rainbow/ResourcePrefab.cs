namespace Rainbow
{
	// PlayerPrefs keys and shared texts.
	public static class ResourcePrefab
	{
		public const string PrefsLifeCount = "LifeCount";
		public const string PrefsLifeTimer = "LifeTimer";
		public const string PrefsExitDateTime = "ExitDateTime";
		// The end of unlimited lives, a DateTime text.
		public const string PrefsLifeUnlimitedEndTime = "LifeUnlimitedEndTime";
		public const string StringFull = "Full";
	}
}
