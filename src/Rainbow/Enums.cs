namespace Rainbow
{
	// None: nothing has happened yet, so the load screen waits.
	public enum LoadStatus
	{
		None,
		FacebookIsNotLoggedIn,
		FacebookIsLoggedIn,
		LoadFacebookInfoComplete,
		LoadFacebookProfileComplete,
		LoadFacebookAppRequestComplete,
		LoadFacebookFriendComplete,
		FirebaseIsLoggedIn,
		LoadFirebaseSnapShotComplete,
		ShowFirebaseSnapshotUiWarning,
		LoadFirebaseFriendSnapshotComplete,
		Complete,
		CompleteUiHandle,
		FacebookLogInError
	}

	// Board indexes its header backgrounds by these values.
	public enum LevelType
	{
		None,
		Order,
		Chocolate,
		IceCream,
		Fighting,
		STAR_1
	}

	public enum LevelStatus
	{
		Lock,
		Active,
		Complete
	}

	public enum PopupObjectType
	{
		LevelTargetPopup,
		AskForLifePopup,
		ConnectingFacebookPopup,
		ConnectSuccessPopup,
		ConnectionFailedPopup,
		FirebaseSnapshotUiWarningPopup,
		OutOfMovePopup,
		TargetMessagePopup,
		WinMessagePopup,
		WinPopup,
		NoMatchesPopup
	}
}
