namespace GameAnalyticsSDK
{
	/// <summary>
	/// Resource flow type sent with resource events.
	/// </summary>
	public enum GAResourceFlowType
	{
	    /// <summary>
	    /// Starts at 1, so Sink is 2 and a default zero matches no flow type.
	    /// </summary>
	    Source = 1,
		Sink	
	};
	
	/// <summary>
	/// Progression status sent with progression events.
	/// </summary>
	public enum GAProgressionStatus
	{
		Start = 1,
	    Complete,
	    Fail
	};

	/// <summary>
	/// Platform enum supporting iOS and Android only.
	/// </summary>
	public enum GAPlatformSignUp
	{
	    /// <summary>
	    /// iOS is 0 here, while GAPlatform reserves 0 for None and moves iOS to 1.
	    /// </summary>
	    iOS = 0,
	    Android
	}

	/// <summary>
	/// Platform enum supporting all platforms.
	/// </summary>
	public enum GAPlatform
	{
	    None = 0,
	    iOS,
		Android
	}

	/// <summary>
	/// Gender values.
	/// </summary>
	public enum GAGender
	{
		Male = 1,
		Female
	}

	/// <summary>
	/// Error severity enum (ordered lowest to highest severity).
	/// </summary>
	public enum GAErrorSeverity
	{
		/// <summary>
		/// Debug is 1 and Critical is 5; new values must keep this ascending order.
		/// </summary>
		Debug = 1,
		Info,
		Warning,
		Error,
		Critical
	}
}
