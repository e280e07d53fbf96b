namespace MATSDK{
	/// <summary>
	/// Mat ad gender. Options are: Unknown, Male or Female.
	/// </summary>
	public enum MATAdGender
	{
		/// <summary>
		/// Unknown. Default behavior.
		/// </summary>
	    UNKNOWN,
		/// <summary>
		/// Male.
		/// </summary>
	    MALE,
		/// <summary>
		/// Female.
		/// </summary>
	    FEMALE
	}

	/// <summary>
	/// MAT banner position.
	/// </summary>
	public enum MATBannerPosition
	{
		/// <summary>
		/// Bottom center.
		/// </summary>
		BOTTOM_CENTER,
		/// <summary>
		/// Top center.
		/// </summary>
		TOP_CENTER
	}
}
