namespace ChartboostSDK
{
	/**
	 *  Returning a type CBClickError back to native code
	 */
	public enum CBClickError
	{
	    /// <summary>
	    /// Values start at 0 in declaration order, so reordering changes the value native code
	    /// receives.
	    /// </summary>
	    UriInvalid,
	    UriUnrecognized,
	    AgeGateFailure,
	    Internal
	}

	/**
	 *  Returning a behavior type CBStatusBarBehavior back to native code
	 */
	public enum CBStatusBarBehavior
	{
		Ignore,				//do not change the status bar visibility
    	RespectButtons,		//shows status bar, does not hide
    	Respect				//shows status bar of either Activity or Web Content window has chrome
	}

	/**
	 *  Returning a CBLevelType for setAchievement type method
	 */
	public enum CBLevelType
	{
		/// <summary>
		/// Numbering starts at 1, so a zero or default value matches no level type.
		/// </summary>
		HIGHEST_LEVEL_REACHED = 1,
		CURRENT_AREA = 2,
		CHARACTER_LEVEL = 3,
		OTHER_SEQUENTIAL = 4,
		OTHER_NONSEQUENTIAL = 5
	}

}
